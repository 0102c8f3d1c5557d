/*
 * A view model for a page that tracks whether the page is showing: PageAppearing and
 * PageDisappearing set IsPageAppeared, so overrides must call base to keep the flag correct.
 * ParentCancelled and ParentBacked are empty hooks.
 */
namespace CYMENIA.UI.ViewModels
{
    public class PageViewModel<TModel> : ViewModel<TModel>, IPageViewModel
        where TModel : class
    {
        string _title;

        public PageViewModel(TModel model = null)
            : base(model)
        {
            IsPageAppeared = false;
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        /// <summary>
        /// A plain auto-property, so changes to it raise no property-change notification.
        /// </summary>
        public bool IsPageAppeared
        {
            get;
            private set;
        }

        public virtual void PageAppearing()
        {
            IsPageAppeared = true;
        }

        public virtual void PageDisappearing()
        {
            IsPageAppeared = false;

        }

        public virtual void ParentCancelled()
        {
        }

        public virtual void ParentBacked()
        {
        }
    }
}
