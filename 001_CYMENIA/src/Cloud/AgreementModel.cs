/*
 * Holds one agreement's type, id and content, set once by the constructor and read-only
 * afterwards.
 */
using System;

namespace CYMENIA.Cloud
{
    public class AgreementModel
	{
		public AgreementModel(AgreementType type, string id, string content)
		{
			Type = type;
			Id = id;
			Content = content;
		}

		public AgreementType Type { get; }

		public string Id { get; }

		public string Content { get; }
	}
}
