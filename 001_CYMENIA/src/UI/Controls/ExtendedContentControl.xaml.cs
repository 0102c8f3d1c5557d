/*
 * Shows a view built from a DataTemplateSelector for the bound Item, and rebuilds it whenever
 * Item, ContentTemplate or the selector changes. Each of those properties routes its change to
 * OnUpdateContent, which picks a template for the current Item, detaches and drops the old view,
 * then installs the new one. The selector-change handler first rejects having both a template and
 * a selector set, then forces the same rebuild. When no selector or no Item is present, the
 * current content is cleared instead.
 */
using System;

using Xamarin.Forms;

using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Controls
{
    public class ExtendedContentControl : ContentView
    {
        /// <summary>
        /// Any change to Item, including setting it to null, goes through OnUpdateContent, so the
        /// displayed view always follows the bound object.
        /// </summary>
        public static readonly BindableProperty ItemProperty = BindableProperty.Create(
            propertyName: nameof(Item), 
            returnType: typeof(object), 
            declaringType: typeof(ExtendedContentControl),
            defaultValue: default(object), 
            defaultBindingMode: BindingMode.OneWay, 
            validateValue: null,
            propertyChanged: OnUpdateContent);

        public object Item
        {
            get { return GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        /// <summary>
        /// Registered with the same change handler as Item, so assigning a template also triggers a
        /// content rebuild.
        /// </summary>
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(
            propertyName: "ContentTemplate", 
            returnType: typeof(DataTemplate), 
            declaringType: typeof(ExtendedContentControl), 
            defaultValue: default(DataTemplate), 
            defaultBindingMode: BindingMode.OneWay, 
            validateValue: null, 
            propertyChanged: OnUpdateContent);

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        public static readonly BindableProperty ContentTemplateSelectorProperty = BindableProperty.Create(
            propertyName: nameof(ContentTemplateSelector), 
            returnType: typeof(DataTemplateSelector), 
            declaringType: typeof(ExtendedContentControl), 
            defaultValue: default(DataTemplateSelector),
            defaultBindingMode: BindingMode.OneWay, 
            validateValue: null, 
            propertyChanged: OnDataTemplateSelectorChanged);

        public DataTemplateSelector ContentTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(ContentTemplateSelectorProperty); }
            set { SetValue(ContentTemplateSelectorProperty, value); }
        }

        private static void OnDataTemplateSelectorChanged(BindableObject bindable, Object oldvalue, Object newvalue)
        {
            ExtendedContentControl control = (ExtendedContentControl)bindable;
            control.OnDataTemplateSelectorChanged((DataTemplateSelector)oldvalue, (DataTemplateSelector)newvalue);
        }

        /// <summary>
        /// The guard only runs when the selector changes, and only rejects a non-null selector
        /// while a template is already set; clearing the selector to null is always allowed and
        /// simply empties the content.
        /// </summary>
        protected virtual void OnDataTemplateSelectorChanged(DataTemplateSelector oldValue, DataTemplateSelector newValue)
        {
            if (this.ContentTemplate != null && newValue != null)
                throw new ArgumentException("Cannot set both ContentTemplate and ContentTemplateSelector", nameof(ContentTemplateSelector));

            // Old and new values are passed as null because OnUpdateContent reads the current
            // properties from the control rather than its arguments.
            OnUpdateContent(this, null, null);
        }

        private static void OnUpdateContent(BindableObject bindable, Object oldvalue, Object newvalue)
        {
            ExtendedContentControl us = (ExtendedContentControl)bindable;
            DataTemplateSelector dtSelector = us.ContentTemplateSelector;
            if (dtSelector != null && us.Item != null)
            {
                // The `as View` cast gives null when the template creates something that is not a
                // View; the old content is still removed below, leaving the control empty.
                View newContent = dtSelector.SelectTemplate(us.Item, bindable).CreateContent() as View;
                View existingContent = us.Content;

                if (existingContent != null)
                {
                    // Clearing the old view's BindingContext before dropping it detaches its
                    // bindings from the previous item.
                    existingContent.BindingContext = null;
                    us.Content = null;
                }
   
                if (newContent != null)
                {
                    // A binding context the template set for itself is kept; only views without
                    // one get the Item.
                    if (newContent.BindingContext == null)
                    {
                        newContent.BindingContext = us.Item;
                    }
                    us.Content = newContent;
                    // The view model is notified only after the view is installed as Content.
                    if (newContent.BindingContext is IPageViewModel vm)
                    {
                        vm.PageAppearing();
                    }
                }
            }
            else
            {
                // Reached when either the selector or the Item is null; any existing view is
                // detached from its context and removed.
                if (us.Content != null)
                {
                    IDisposable disposable = us.Content.BindingContext as IDisposable;
                    us.Content.BindingContext = null;
                    us.Content = null;
                }
            }
        }
    }
}
