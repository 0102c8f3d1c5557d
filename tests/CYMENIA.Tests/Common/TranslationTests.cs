/*
 * Loads a small translation CSV and checks lookups. A filled French cell is used, while an empty
 * cell or a missing row falls back to the English text.
 */
using System.IO;
using System.Text;
using CYMENIA.Common.Translation;
using Xunit;

namespace CYMENIA.Tests.Common
{
    public class TranslationTests
    {
        [Fact]
        public void ReportTextsComeFromTheCsvAndFallBackToTheEnglishAttribute()
        {
            // The NotAnId row names no TranslationID, and the Sex row has no French text.
            var csv = "-,ID,EN,FR\n1,Report_Info_Weight,Weight,Poids\n2,NotAnId,x,y\n3,Report_Info_Sex,Sex,\n";
            TranslationManager.Initialize(TranslationsCSVProvider.Create(new MemoryStream(Encoding.UTF8.GetBytes(csv))));

            Assert.Equal("Poids", TranslationManager.Translate(TranslationID.Report_Info_Weight, TranslationLangID.FR));
            Assert.Equal("Sex", TranslationManager.Translate(TranslationID.Report_Info_Sex, TranslationLangID.FR));
            // DOB has no CSV row, so the German lookup falls back to the English attribute text.
            Assert.Equal("Date of Birth", TranslationManager.Translate(TranslationID.Report_Info_DOB, TranslationLangID.DE));
            Assert.Equal("Weight", (string)new TranslatedText(TranslationID.Report_Info_Weight));
        }
    }
}
