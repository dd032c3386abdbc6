/*
 * Extends a label control with three bindable properties for a secondary description: its text,
 * its style and its text color. Each setter returns early when the new value equals the current
 * one. Otherwise it stores the value through SetValue and then raises a change notification under
 * the property's own name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dordenor.Sdk.XF.Controls;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;

namespace Belberel.Sdk.XF.Controls
{
    public partial class MetadataRow : CustomLabel
    {
        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(MetadataRow), null);

        /// <summary>
        /// One Style instance, targeting CustomLabel, is created here and serves as the default for
        /// every MetadataRow.
        /// </summary>
        public static readonly BindableProperty DescriptionStyleProperty = BindableProperty.Create(nameof(DescriptionStyle), typeof(Style), typeof(MetadataRow), new Style(typeof(CustomLabel)));

        public static readonly BindableProperty DescriptionTextColorProperty =
            BindableProperty.Create(nameof(DescriptionTextColor), typeof(Color), typeof(MetadataRow), Color.Black);

        public MetadataRow() => this.InitializeComponent();


        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set
            {
                // The comparison is ordinal, and two nulls count as equal, so setting null over
                // null does nothing.
                if (string.Equals(Description, value))
                {
                    return; // Don't fire unnecessary notifications.
                }

                this.SetValue(DescriptionProperty, value);
                // With no argument, the caller's member name supplies "Description".
                this.OnPropertyChanged();
            }
        }

        public Style DescriptionStyle
        {
            get => (Style)this.GetValue(DescriptionStyleProperty);
            set
            {
                // The static object.Equals treats two nulls as equal and otherwise defers to the
                // Style's own Equals.
                if (Equals(this.DescriptionStyle, value))
                {
                    return; // Don't fire unnecessary notifications.
                }

                this.SetValue(DescriptionStyleProperty, value);
                this.OnPropertyChanged();
            }
        }

        public Color DescriptionTextColor
        {
            get => (Color)GetValue(DescriptionTextColorProperty);
            set
            {
                // Color is a struct, so this compares by value.
                if (EqualityComparer<Color>.Default.Equals(this.DescriptionTextColor, value))
                {
                    return; // Don't fire unnecessary notifications.
                }

                this.SetValue(DescriptionTextColorProperty, value);
                this.OnPropertyChanged();
            }
        }
    }
}
