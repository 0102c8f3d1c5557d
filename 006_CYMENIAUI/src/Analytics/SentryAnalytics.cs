/*
 * Puts the signed-in cloud account onto the Sentry scope as its user, so later Sentry events carry
 * that identity.
 */
using System.Collections.Generic;
using Sentry;
using CYMENIA.Analytics;
using CYMENIA.Cloud;

namespace CYMENIA.UI.Analytics
{
	public class SentryAnalytics : BaseAnalytics
	{
		public override void SetEnabled(bool enable)
		{
			
		}
		
		protected override void TrackEvent(string name, IDictionary<string, string> properties = null)
		{
			
		}

		public override void SetCloudUser(UserAccountModel user)
		{
			SentrySdk.ConfigureScope(scope => 
			{
				// Name becomes Username and UserAccountId becomes Id; a null user throws here.
				scope.User = new SentryUser {Username = user.Name, Id = user.UserAccountId};
			});	
		}
	}
}
