/*
 * Loads the report translation table from a CSV file embedded in a given assembly. The resource
 * name is formed by appending the file name to the root path.
 */
using System.Reflection;
using CYMENIA.Common.Translation;

using System.IO;


namespace CYMENIA.Common.Reporting
{
	public class DefaultReportTranslationsFactory : IReportTranslationsProviderFactory
	{
		protected readonly Assembly _resourceAssembly;
		protected readonly string _resourceRootPath;
		public static readonly string TRANSLATIONS_FILENAME = "ReportTranslation.csv";

		public DefaultReportTranslationsFactory(Assembly resourceAssembly, string resourceRootPath)
		{
			_resourceAssembly = resourceAssembly;
			_resourceRootPath = resourceRootPath;
		}

		public ITranslationsProvider Create()
		{
			// Plain concatenation is used, so the root path must already end with its separator. A
			// root of "Res." gives "Res.ReportTranslation.csv".
			var resourcePath = _resourceRootPath + TRANSLATIONS_FILENAME;

			// The resource stream is disposed as soon as Create returns, so the CSV provider gets
			// no later chance to read from it.
			using(var stream = _resourceAssembly.GetManifestResourceStream(resourcePath))
			{
				var translations = TranslationsCSVProvider.Create(stream);
				return translations;
			}
		}
	}
}
