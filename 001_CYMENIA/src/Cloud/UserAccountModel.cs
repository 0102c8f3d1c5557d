/*
 * Holds a cloud account's id, name and two policy flags, assigned only in the constructor since
 * every setter is private.
 */
namespace CYMENIA.Cloud
{
    public class UserAccountModel
    {
        public UserAccountModel(string accountId, string name, bool termsPolicyAccepted, bool privacyPolicyAccepted)
        {
            UserAccountId = accountId;
            Name = name;
            TermsPolicyAccepted = termsPolicyAccepted;
            PrivacyPolicyAccepted = privacyPolicyAccepted;
        }

        public string UserAccountId { get; private set; }

        public string Name { get; private set; }

        public bool TermsPolicyAccepted { get; private set; }

        public bool PrivacyPolicyAccepted { get; private set; }

        /// <summary>
        /// True only when both flags are true, e.g. terms true and privacy false gives false.
        /// </summary>
        public bool AllPoliciesAccepted =>
                TermsPolicyAccepted &&
                PrivacyPolicyAccepted;
    }
}
