/*
 * Groups feed rows under one date heading. The title is the date in the current culture's long
 * date pattern ("D"), and two groups are equal when their titles match and their row collections
 * match under SafeSequenceEqual.
 */
using System;
using CYMENIA.Common.Util;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.FeedPage
{
    public class FeedGroupViewModel : ListViewGroupViewModel<FeedCellViewModel>, IEquatable<FeedGroupViewModel>
    {
        public FeedGroupViewModel(DateTime date) : base(null)
        {
            Title = date.ToString("D");
        }

        public bool Equals(FeedGroupViewModel other)
        {
            if (other is null) return false;

            return string.Equals(Title, other.Title) && 
                   CYMENIA.Common.Util.CollectionExtensions.SafeSequenceEqual(Model, other.Model);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return Equals(obj as FeedGroupViewModel);
        }


        public override int GetHashCode()
        {
            // Uses the title alone, which any two equal groups share.
            return HashCode.Combine(Title);
        }
    }
}
