/*
 * Maps each known report image type to an image embedded as a resource and loaded through the PDF
 * factory passed in. A type without a case yields null rather than an exception, so callers must
 * cope with a missing image. Create is virtual so a subclass can supply its own images and defer
 * to this mapping.
 */
using CYMENIA.PDF;

namespace CYMENIA.Common.Reporting
{
	public class DefaultReportImageFactory : IReportImageFactory
	{

		public virtual IPdfImage Create(
			IPdfFactory factory,
			ReportImageType type)
		{
			switch(type)
			{
				case ReportImageType.ReportLogo:
					return factory.CreateImageFromResource("PeldeTixLogo.png");
				case ReportImageType.ReportLogoCube:
					return factory.CreateImageFromResource("PeldeTixCube.png");
				case ReportImageType.BackgroundVmPro:
					return factory.CreateImageFromResource("PerspectiveVmProOpaque.jpg");
				case ReportImageType.CaloricBalance:
					return factory.CreateImageFromResource("CaloricBalance.png");
				case ReportImageType.TestPlanDiet:
					return factory.CreateImageFromResource("TestPlanDiet.png");
				case ReportImageType.WassermanGears:
					return factory.CreateImageFromResource("WassermanGears.png");
				case ReportImageType.BodyLungs:
					return factory.CreateImageFromResource("BodyLungs.jpg");
				case ReportImageType.BodyCirculatory:
					return factory.CreateImageFromResource("BodyCirculatory.jpg");
				case ReportImageType.TestPlanTrain:
					return factory.CreateImageFromResource("TestPlanTrain.png");
				default:
					return null;
			}
		}
	}
}
