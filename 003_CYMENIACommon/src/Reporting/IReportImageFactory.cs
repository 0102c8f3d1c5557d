/*
 * Names the images a report can use and creates a PDF image for one through a given PDF factory.
 * Only the first two types have explicit values; the rest continue from 2 upward.
 */
using CYMENIA.PDF;

namespace CYMENIA.Common.Reporting {
    public enum ReportImageType {
        ReportLogo = 0,
        ReportLogoCube = 1,
        BackgroundVmPro,
        CaloricBalance,
        TestPlanDiet,
        WassermanGears,
        BodyLungs,
        BodyCirculatory,
        TestPlanTrain
    }

    public interface IReportImageFactory {
        IPdfImage Create(IPdfFactory factory, ReportImageType type);
    }
}
