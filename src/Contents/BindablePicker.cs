/*
 * Extends the Xamarin.Forms Picker so that a bound list of arbitrary objects and a selected object
 * can drive it. Setting ItemsSource or DisplayProperty rebuilds the picker's text entries from the
 * list. Each entry comes from the named property, read by reflection, or else from ToString, and
 * the current item is then selected again. SelectedItem and SelectedIndex are kept in step in both
 * directions: a new selected object moves the index, and a choice of index writes the object back
 * through the two-way binding. SearchPlaceholder and NothingFoundPlaceholder are only stored here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Xamarin.Forms;

namespace ObbeVan.Contents
{
    public class BindablePicker : Picker
    {
        /// <summary>
        /// Two-way by default, so a choice made in the picker flows back to the bound source.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(Object), typeof(BindablePicker), null, propertyChanged: OnSelectedItemChanged, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Declared as an IEnumerable but read through the IList-typed ItemsSource property, which
        /// needs indexing and Count.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(BindablePicker), null, propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty DisplayPropertyProperty =
            BindableProperty.Create(nameof(DisplayProperty), typeof(string), typeof(BindablePicker), null, propertyChanged: OnDisplayPropertyChanged);

        public static readonly BindableProperty SearchPlaceholderProperty =
            BindableProperty.Create(nameof(SearchPlaceholder), typeof(string), typeof(BindablePicker), null);

        public static readonly BindableProperty NothingFoundPlaceholderProperty =
            BindableProperty.Create(nameof(NothingFoundPlaceholder), typeof(string), typeof(BindablePicker), null);

        public BindablePicker() => this.SelectedIndexChanged += OnSelectedIndexChanged;

        public new IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set
            {
                SetValue(SelectedItemProperty, value);

                // With no list the index is reset to -1. With a list that does not contain the
                // value, the index is left as it was.
                if(ItemsSource != null)
                {
                    if(ItemsSource.Contains(SelectedItem))
                        SelectedIndex = ItemsSource.IndexOf(this.SelectedItem);
                }
                else
                    SelectedIndex = -1;
            }
        }

        public string DisplayProperty
        {
            get => (string)GetValue(DisplayPropertyProperty);
            set => SetValue(DisplayPropertyProperty, value);
        }


        public string SearchPlaceholder
        {
            get => (string)GetValue(SearchPlaceholderProperty);
            set => SetValue(SearchPlaceholderProperty, value);
        }

        public string NothingFoundPlaceholder
        {
            get => (string)GetValue(NothingFoundPlaceholderProperty);
            set => SetValue(NothingFoundPlaceholderProperty, value);
        }

        /// <summary>
        /// Skips -1 (nothing chosen) and any index past the list, for example index 3 when Count is
        /// 3, before copying the chosen object into SelectedItem.
        /// </summary>
        void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if(ItemsSource == null || SelectedIndex < 0 || SelectedIndex >= ItemsSource.Count)
                return;
            SelectedItem = ItemsSource[SelectedIndex];
        }

        static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = (BindablePicker)bindable;
            // Passes the value back through the setter, which also tries to move SelectedIndex
            // using the list's own Contains and IndexOf.
            picker.SelectedItem = newValue;

            if(picker.ItemsSource != null && picker.SelectedItem != null)
            {
                int i = 0;
                // This search compares references, since both sides are typed object, so an equal
                // but distinct object does not match; it stops at the first match.
                foreach(var item in picker.ItemsSource)
                {
                    if(item == picker.SelectedItem)
                    {
                        picker.SelectedIndex = i;
                        break;
                    }
                    i++;
                }
            }
        }

        static void OnDisplayPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = (BindablePicker)bindable;
            picker.DisplayProperty = (string)newValue;
            LoadItemsAndSetSelected(bindable);
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = (BindablePicker)bindable;
            picker.ItemsSource = (IList)newValue;
            LoadItemsAndSetSelected(bindable);
        }

        /// <summary>
        /// Items is rebuilt only when a list is set; a null list leaves the old entries in place.
        /// Each entry's position i equals its index in ItemsSource, so SelectedIndex can be set as
        /// the loop reaches the selected object.
        /// </summary>
        static void LoadItemsAndSetSelected(BindableObject bindable)
        {
            var picker = (BindablePicker)bindable;
            if(picker.ItemsSource != null)
            {
                picker.Items.Clear();
                int i = 0;
                foreach(var item in picker.ItemsSource)
                {
                    string name = string.Empty;
                    if(picker.DisplayProperty != null)
                    {
                        // Property names match ignoring case. If none matches, or it holds null,
                        // the entry is an empty string.
                        var propDef = item.GetType().GetRuntimeProperties().FirstOrDefault(p => string.Equals(p.Name, picker.DisplayProperty, StringComparison.OrdinalIgnoreCase));
                        if(propDef != null)
                            name = propDef.GetValue(item)?.ToString() ?? string.Empty;
                    }
                    else
                    {
                        name = item.ToString();
                    }

                    picker.Items.Add(name);

                    // Compares references again. The loop does not stop here, so if the selected
                    // object appears twice, the last position wins.
                    if(picker.SelectedItem != null && picker.SelectedItem == item)
                        picker.SelectedIndex = i;
                    i++;
                }
            }
        }
    }
}
