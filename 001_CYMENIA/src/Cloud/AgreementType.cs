/*
 * Kinds of user agreement the cloud manager can fetch and accept.
 */
namespace CYMENIA.Cloud
{
    public enum AgreementType
    {
        TermsOfUse,
        Privacy
    }
}
