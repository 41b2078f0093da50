/*
 * Holds the app's shared XAML styles and style parameters as static properties and exposes them to
 * markup through markup extensions. CoreStyle's static constructor builds every Style once,
 * reading colours, font sizes, font families and the corner radius from CoreColor, CoreFont and
 * CoreStyleDetail at that moment. In XAML the positional argument fills Property_Name, and
 * ProvideValue finds the property with that name by reflection, ignoring case, and returns its
 * current value. A property setter replaces the stored value only when it differs and raises no
 * notification, so controls that already took a style keep the old one.
 */
using MideLor.config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace MideLor.render
{
	/// <summary>
	/// The positional argument in markup, as in {CoreStyle Label_Style}, is assigned to
	/// Property_Name before ProvideValue runs.
	/// </summary>
	[ContentProperty("Property_Name")]
	public class CoreStyle : Xamarin.Forms.Xaml.IMarkupExtension
	{
		#region LABEL
		/// <summary>
		/// Backing fields stay null only until the static constructor fills them on first use of
		/// the type.
		/// </summary>
		static Style label_Style = null;
		public static Style Label_Style
		{
			get { return label_Style; }
			set { SetPropertyField(ref label_Style, value); }
		}

		static Style label_Bold_Style = null;
		public static Style Label_Bold_Style
		{
			get { return label_Bold_Style; }
			set { SetPropertyField(ref label_Bold_Style, value); }
		}
		#endregion
		#region FORM
		static Style form_Entry = null;
		public static Style Form_Entry
		{
			get { return form_Entry; }
			set { SetPropertyField(ref form_Entry, value); }
		}
		static Style form_Big_Entry = null;
		public static Style Form_Big_Entry
		{
			get { return form_Big_Entry; }
			set { SetPropertyField(ref form_Big_Entry, value); }
		}
		static Style form_Switch = null;
		public static Style Form_Switch
		{
			get { return form_Switch; }
			set { SetPropertyField(ref form_Switch, value); }
		}
		static Style form_Label_Title = null;
		public static Style Form_Label_Title
		{
			get { return form_Label_Title; }
			set { SetPropertyField(ref form_Label_Title, value); }
		}
		static Style form_Label_Before_Entry = null;
		public static Style Form_Label_Before_Entry
		{
			set => SetPropertyField(ref form_Label_Before_Entry, value);
			get => form_Label_Before_Entry;
		}
		#endregion
		#region FRAME
		static Style frame_Element = null;
		public static Style Frame_Element
		{
			get { return frame_Element; }
			set { SetPropertyField(ref frame_Element, value); }
		}
		static Style frame_Small_Element = null;
		public static Style Frame_Small_Element
		{
			get { return frame_Small_Element; }
			set { SetPropertyField(ref frame_Small_Element, value); }
		}
		static Style frame_Label_Title = null;
		public static Style Frame_Label_Title
		{
			get { return frame_Label_Title; }
			set { SetPropertyField(ref frame_Label_Title, value); }
		}
		#endregion
		#region BUTTON
		static Style button_With_Busy_Indicator_Button = null;
		public static Style Button_With_Busy_Indicator_Button
		{
			get { return button_With_Busy_Indicator_Button; }
			set { SetPropertyField(ref button_With_Busy_Indicator_Button, value); }
		}
		static Style button_Frame = null;
		public static Style Button_Frame
		{
			get { return button_Frame; }
			set { SetPropertyField(ref button_Frame, value); }
		}
		#endregion
		#region LIST
		static Style list_Element = null;
		public static Style List_Element
		{
			get { return list_Element; }
			set { SetPropertyField(ref list_Element, value); }
		}
		#endregion
		/// <summary>
		/// Name of the static property to return, matched ignoring case: "label_style" finds
		/// Label_Style.
		/// </summary>
		public string Property_Name { get; set; }

		/// <summary>
		/// Stores newValue only when EqualityComparer&lt;T&gt;.Default reports it differs from the
		/// current value; no event follows, so the effect is a plain assignment that skips equal
		/// values.
		/// </summary>
		protected static void SetPropertyField<T>(ref T field, T newValue)
		{
			if (!EqualityComparer<T>.Default.Equals(field, newValue))
			{
				field = newValue;
			}
		}
		/// <summary>
		/// Takes the first runtime property whose name equals Property_Name ignoring case and reads
		/// it; the static getters ignore the this argument. A name that matches nothing gives null
		/// through FirstOrDefault and the null-conditional, with no exception. For example,
		/// "frame_element" returns the Style built for Frame_Element.
		/// </summary>
		public object ProvideValue(IServiceProvider serviceProvider)
		{
			try
			{
				return GetType().GetRuntimeProperties().FirstOrDefault(p => string.Equals(p.Name, Property_Name, StringComparison.OrdinalIgnoreCase))?.GetValue(this);
			}
			catch (Exception e)
			{
				// An exception from reflection or a getter goes to the app's exception handler,
				// and the method then falls through to return null.
				debug.CoreExceptionHandler.SentryMideLorException(e);
			}

			return null;
		}
		/// <summary>
		/// Runs once, before the first access to any CoreStyle member, and copies the values
		/// CoreColor, CoreFont and CoreStyleDetail hold at that moment into the setters. Those
		/// sources must already hold their final values by then: a TextFontFamily assigned later
		/// does not reach these styles, and since it starts null, the FontFamily setters get null
		/// unless it is set first.
		/// </summary>
		static CoreStyle()
		{
			#region CORE
			#region LABEL
			label_Style = new Style(typeof(Xamarin.Forms.Label))
			{
				Setters =
				{
					new Setter
					{
						Property = Xamarin.Forms.Label.TextColorProperty,
						Value = CoreColor.TextColor
					},
					new Setter
					{
						Property = Xamarin.Forms.Label.FontFamilyProperty,
						Value = CoreStyleDetail.TextFontFamily
					}
				}
			};
			// Same text colour as Label_Style, plus Bold attributes and the bold font family.
			label_Bold_Style = new Style(typeof(Xamarin.Forms.Label))
			{
				Setters =
				{
					new Setter
					{
						Property = Xamarin.Forms.Label.TextColorProperty,
						Value = CoreColor.TextColor
					},
					new Setter
					{
						Property = Xamarin.Forms.Label.FontAttributesProperty,
						Value = Xamarin.Forms.FontAttributes.Bold
					},
					new Setter
					{
						Property = Xamarin.Forms.Label.FontFamilyProperty,
						Value = CoreStyleDetail.TextBoldFontFamily
					}
				}
			};
			#endregion
			#region FORM
			// Form_Entry and Form_Big_Entry differ only in font size: BaseFontSize20 here and
			// BaseFontSize22 for the big variant.
			form_Entry = new Style(typeof(Xamarin.Forms.Entry))
			{
				Setters =
				{
					new Setter
					{
						Property = Xamarin.Forms.Entry.FontSizeProperty,
						Value = CoreFont.BaseFontSize20
					},
					new Setter
					{

						Property = Xamarin.Forms.Entry.BackgroundColorProperty,
						Value = CoreColor.EntryBackground
					},
					new Setter
					{
						Property = Xamarin.Forms.Entry.TextColorProperty,
						Value = CoreColor.EntryTextColor
					},

					new Setter
					{
						Property = Xamarin.Forms.Entry.PlaceholderColorProperty,
						Value = CoreColor.EntryPlaceholderColor
					},
					new Setter
					{
						Property = Xamarin.Forms.Entry.FontFamilyProperty,
						Value = CoreStyleDetail.TextFontFamily
					}

				}
			};
			form_Big_Entry = new Style(typeof(Xamarin.Forms.Entry))
			{
				Setters =
				{
					new Setter
					{
						Property = Xamarin.Forms.Entry.FontSizeProperty,
						Value = CoreFont.BaseFontSize22
					},
					new Setter
					{
						Property = Xamarin.Forms.Entry.BackgroundColorProperty,
						Value = CoreColor.EntryBackground
					},
					new Setter
					{
						Property = Xamarin.Forms.Entry.TextColorProperty,
						Value = CoreColor.EntryTextColor
					},

					new Setter
					{
						Property = Xamarin.Forms.Entry.PlaceholderColorProperty,
						Value = CoreColor.EntryPlaceholderColor
					},
					new Setter
					{
						Property = Xamarin.Forms.Entry.FontFamilyProperty,
						Value = CoreStyleDetail.TextFontFamily
					}
				}
			};
			// Switch style: transparent background, the highlight colour when on, and a fixed hex
			// colour for the thumb.
			form_Switch = new Style(typeof(Xamarin.Forms.Switch))
			{
				Setters =
				{
					new Setter
					{
						Property = Xamarin.Forms.Switch.BackgroundColorProperty,
						Value =  Xamarin.Forms.Color.Transparent
					},
					new Setter
					{
						Property = Xamarin.Forms.Switch.OnColorProperty,
						Value =  CoreColor.AppHighlight
					},
					new Setter
					{
						Property = Xamarin.Forms.Switch.ThumbColorProperty,
						Value =  Xamarin.Forms.Color.FromHex("#403E37")
					}
				}
			};
			// Form_Label_Title and Form_Label_Before_Entry share bold weight, text colour and the
			// bold font family; the title uses BaseFontSize19 and the label before an entry uses
			// BaseFontSize18.
			form_Label_Title = new Style(typeof(Xamarin.Forms.Label))
			{
				Setters =
				{
					new Setter
					{
						Property = Xamarin.Forms.Label.FontSizeProperty,
						Value = CoreFont.BaseFontSize19
					},
					new Setter
					{
						Property = Xamarin.Forms.Label.FontAttributesProperty,
						Value = Xamarin.Forms.FontAttributes.Bold
					},
					new Setter
					{
						Property = Xamarin.Forms.Label.TextColorProperty,
						Value = CoreColor.TextColor
					},
					new Setter
					{
						Property = Xamarin.Forms.Label.FontFamilyProperty,
						Value = CoreStyleDetail.TextBoldFontFamily
					}
				}
			};
			form_Label_Before_Entry = new Style(typeof(Xamarin.Forms.Label))
			{
				Setters =
				{
					new Setter
					{
						Property = Xamarin.Forms.Label.FontSizeProperty,
						Value = CoreFont.BaseFontSize18
					},
					new Setter
					{
						Property = Xamarin.Forms.Label.FontAttributesProperty,
						Value = Xamarin.Forms.FontAttributes.Bold
					},
					new Setter
					{
						Property = Xamarin.Forms.Label.TextColorProperty,
						Value = CoreColor.TextColor
					},
					new Setter
					{
						Property = Xamarin.Forms.Label.FontFamilyProperty,
						Value = CoreStyleDetail.TextBoldFontFamily
					}
				}
			};
			#endregion
			#region FRAME
			// Frame_Element and Frame_Small_Element are identical except for margin: 6 units left
			// and right here, and none for the small variant.
			frame_Element = new Style(typeof(Xamarin.Forms.Frame))
			{
				Setters =
				{
					new Setter
					{
						Property = Xamarin.Forms.Frame.BackgroundColorProperty,
						Value =  CoreColor.AppFrameBackground
					},
					new Setter
					{
						Property = Xamarin.Forms.Frame.CornerRadiusProperty,
						Value =  CoreStyleDetail.FrameCornerRadius
					},
					new Setter
					{
						Property = Xamarin.Forms.Frame.PaddingProperty,
						Value = 10
					},
					new Setter
					{
						Property = Xamarin.Forms.Frame.MarginProperty,
						Value = new Thickness(6,0,6,0)
					},
					new Setter
					{
						Property = Xamarin.Forms.Frame.BorderColorProperty,
						Value =  CoreColor.AppFrameBorderColor
					},
					new Setter
					{
						Property = Xamarin.Forms.Frame.HasShadowProperty,
						Value =  false
					},
					new Setter
					{
						Property = Xamarin.Forms.Frame.IsClippedToBoundsProperty,
						Value =  true
					}
				}
			};
			frame_Small_Element = new Style(typeof(Xamarin.Forms.Frame))
			{
				Setters =
				{
					new Setter
					{
						Property = Xamarin.Forms.Frame.BackgroundColorProperty,
						Value =  CoreColor.AppFrameBackground
					},
					new Setter
					{
						Property = Xamarin.Forms.Frame.CornerRadiusProperty,
						Value =  CoreStyleDetail.FrameCornerRadius
					},
					new Setter
					{
						Property = Xamarin.Forms.Frame.PaddingProperty,
						Value = 10
					},
					new Setter
					{
						Property = Xamarin.Forms.Frame.MarginProperty,
						Value = 0
					},
					new Setter
					{
						Property = Xamarin.Forms.Frame.BorderColorProperty,
						Value =  CoreColor.AppFrameBorderColor
					},
					new Setter
					{
						Property = Xamarin.Forms.Frame.HasShadowProperty,
						Value =  false
					},
					new Setter
					{
						Property = Xamarin.Forms.Frame.IsClippedToBoundsProperty,
						Value =  true
					}
				}
			};
			// Frame title label with the bold font family and weight, using BaseFontSize20 where
			// the form title uses BaseFontSize19.
			frame_Label_Title = new Style(typeof(Xamarin.Forms.Label))
			{
				Setters =
				{
					new Setter
					{
						Property = Xamarin.Forms.Label.FontSizeProperty,
						Value = CoreFont.BaseFontSize20
					},
					new Setter
					{
						Property = Xamarin.Forms.Label.FontAttributesProperty,
						Value = Xamarin.Forms.FontAttributes.Bold
					},
					new Setter
					{
						Property = Xamarin.Forms.Label.TextColorProperty,
						Value = CoreColor.TextColor
					},
					new Setter
					{
						Property = Xamarin.Forms.Label.FontFamilyProperty,
						Value = CoreStyleDetail.TextBoldFontFamily
					}
				}
			};
			#endregion
			#region BUTTON
			// Button style: theme background, border and text colours, the bold font family,
			// padding 5, corner radius 7 and a 1-unit border.
			button_With_Busy_Indicator_Button = new Style(typeof(Xamarin.Forms.Button))
			{
				Setters =
				{
					new Setter
					{
						Property = Xamarin.Forms.Button.BackgroundColorProperty,
						Value =  CoreColor.ButtonBackgroundColor
					},
					new Setter
					{
						Property = Xamarin.Forms.Button.FontAttributesProperty,
						Value =  FontAttributes.Bold
					},
					new Setter
					{
						Property = Xamarin.Forms.Button.BorderColorProperty,
						Value =  CoreColor.ButtonBorderColor
					},
					new Setter
					{

						Property = Xamarin.Forms.Button.FontSizeProperty,
						Value = CoreFont.BaseFontSize18
					},
					new Setter
					{
						Property = Xamarin.Forms.Button.FontAttributesProperty,
						Value = FontAttributes.Bold
					},
					new Setter
					{
						Property = Xamarin.Forms.Button.TextColorProperty,
						Value = CoreColor.ButtonTextColor
					},
					new Setter
					{
						Property = Xamarin.Forms.Button.PaddingProperty,
						Value = 5
					},
					new Setter
					{
						Property = Xamarin.Forms.Button.CornerRadiusProperty,
						Value = 7
					},
					new Setter
					{
						Property = Xamarin.Forms.Button.BorderWidthProperty,
						Value = 1
					},
					new Setter
					{
						Property = Xamarin.Forms.Button.FontFamilyProperty,
						Value = CoreStyleDetail.TextBoldFontFamily
					}
				}
			};
			// A Frame that reuses the button background and border colours, pads only left and
			// right by 5, has corner radius 5 and draws no shadow.
			button_Frame = new Style(typeof(Xamarin.Forms.Frame))
			{
				Setters =
				{
					new Setter
					{
						Property = Xamarin.Forms.Frame.BackgroundColorProperty,
						Value =  CoreColor.ButtonBackgroundColor
					},
					new Setter
					{
						Property = Xamarin.Forms.Frame.BorderColorProperty,
						Value =  CoreColor.ButtonBorderColor
					},
					new Setter
					{
						Property = Xamarin.Forms.Frame.PaddingProperty,
						Value = new Thickness(5,0,5,0)
					},
					new Setter
					{
						Property = Xamarin.Forms.Frame.CornerRadiusProperty,
						Value = 5
					},
					new Setter
					{
						Property = Xamarin.Forms.Frame.HasShadowProperty,
						Value = false
					},
				}
			};
			#endregion
			#region LIST
			// List style: transparent background, gray separators and no margin.
			list_Element = new Style(typeof(Xamarin.Forms.ListView))
			{
				Setters =
				{
					new Setter
					{
						Property = Xamarin.Forms.ListView.BackgroundColorProperty,
						Value = Xamarin.Forms.Color.Transparent
					},
					new Setter
					{
						Property = Xamarin.Forms.ListView.SeparatorColorProperty,
						Value = Xamarin.Forms.Color.Gray
					},
					new Setter
					{
						Property = Xamarin.Forms.ListView.MarginProperty,
						Value = 0
					}
				}
			};
			#endregion
			#endregion
		}
	}

	/// <summary>
	/// Markup extension for the style parameters CoreStyle reads while building its styles; they
	/// must be set before CoreStyle is first used, because later changes do not reach styles that
	/// are already built.
	/// </summary>
	[ContentProperty("Property_Name")]
	public class CoreStyleDetail : Xamarin.Forms.Xaml.IMarkupExtension
	{
		/// <summary>
		/// Corner radius shared by both frame styles; 7 unless reassigned.
		/// </summary>
		static float frameCornerRadius = 7;
		public static float FrameCornerRadius
		{
			get { return frameCornerRadius; }
			set { SetPropertyField(ref frameCornerRadius, value); }
		}

		/// <summary>
		/// Font families start null; whatever is assigned before CoreStyle's static constructor
		/// runs is fixed into every style that sets FontFamily.
		/// </summary>
		static string textFontFamily = null;
		public static string TextFontFamily
		{
			get { return textFontFamily; }
			set { SetPropertyField(ref textFontFamily, value); }
		}

		static string textBoldFontFamily = null;
		public static string TextBoldFontFamily
		{
			get { return textBoldFontFamily; }
			set { SetPropertyField(ref textBoldFontFamily, value); }
		}

		public string Property_Name { get; set; }

		protected static void SetPropertyField<T>(ref T field, T newValue)
		{
			if (!EqualityComparer<T>.Default.Equals(field, newValue))
			{
				field = newValue;
			}
		}
		/// <summary>
		/// Same reflective, case-insensitive lookup as CoreStyle.ProvideValue: "framecornerradius"
		/// yields the float 7 unless it was changed, and an unknown name yields null.
		/// </summary>
		public object ProvideValue(IServiceProvider serviceProvider)
		{
			try
			{
				return GetType().GetRuntimeProperties().FirstOrDefault(p => string.Equals(p.Name, Property_Name, StringComparison.OrdinalIgnoreCase))?.GetValue(this);
			}
			catch (Exception e)
			{
				// After the handler records the exception, the method returns 7 instead of null.
				debug.CoreExceptionHandler.SentryMideLorException(e);
			}

			return 7;
		}
	}
}
