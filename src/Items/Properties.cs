/*
 * Exposes a sketch item's extended properties to WPF bindings, layering the item's own values over
 * a set of default properties and converting model colours and alignment into WPF Color, Brush and
 * TextAlignment values. Assigning Item or DefaultProperties raises a change notification for every
 * model property. OnPropertyChanged then re-subscribes private trackers to the current colour,
 * text style and extra-text objects, whose own change events recompute the derived WPF values and
 * raise their notifications. Reading State, TextStyle or ExtraText copies a default value into the
 * item when the item has none, so later edits land on the item's own copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using UISketch.Changes.Interface;
using UISketch.Model;

namespace UISketch.Items
{
	public sealed class Properties : DependencyObject, IItemProperties
	{
		/// <summary>
		/// Backing dependency property for ForegroundColor; its change callback raises
		/// PropertyChanged, so listeners to that event also hear of SetValue changes.
		/// </summary>
		private static DependencyProperty s_ForegroundColor =
			DependencyProperty.Register("ForegroundColor",
			                            typeof (System.Windows.Media.Color),
										typeof (Properties),
										new PropertyMetadata(default(System.Windows.Media.Color), OnChangeForegroundColor));

		private static DependencyProperty s_BackgroundColor =
					DependencyProperty.Register("BackgroundColor",
												typeof (System.Windows.Media.Color),
												typeof (Properties),
												new PropertyMetadata(default(System.Windows.Media.Color), OnChangeBackgroundColor));
		/// <summary>
		/// Defaults to Center and has no change callback; the TextAlignment setter raises the
		/// notification itself.
		/// </summary>
		private static DependencyProperty s_TextAlignment =
					DependencyProperty.Register("TextAlignment",
												typeof (TextAlignment),
												typeof (Properties),
												new PropertyMetadata(TextAlignment.Center));

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged first. For the four model names below, it then hands the current
		/// effective object to a private tracker that moves its event subscription onto that
		/// object. This keeps the derived WPF values in step both when Item is swapped and when
		/// change events are forwarded from the item's own properties.
		/// </summary>
		public void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
			switch (propertyName)
			{
				case "Foreground":
					FgCol = Foreground;
					break;
				case "Background":
					BgCol = Background;
					break;
				case "TextStyle":
					TxStyle = TextStyle;
					break;
				case "ExtraText":
					ExText = ExtraText;
					break;
			}
		}

		/// <summary>
		/// These fields hold the item being shown, its extended properties (subscribed to while
		/// held) and the fallback set consulted when the item has no value of its own.
		/// </summary>
		private ISketchItem m_Item;
		private ISketchItemExtendedProperties m_ItemProperties;
		private ISketchItemExtendedProperties m_DefaultProperties;

		/// <summary>
		/// These are the objects the trackers FgCol, BgCol, TxStyle and ExText are currently
		/// subscribed to; they are compared by reference, so a repeated notification with the same
		/// object does nothing.
		/// </summary>
		private ISketchItemColor m_ForegroundColor;
		private ISketchItemColor m_BackgroundColor;
		private ISketchItemTextStyle m_TextStyle;
		private ISketchItemExtraText m_ExtraText;

		/// <summary>
		/// Two states match when Enabled, Open and Selected agree; no other members are compared.
		/// Two nulls match through ReferenceEquals.
		/// </summary>
		private static bool Equals(ISketchItemState a, ISketchItemState b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (a == null) return false;
			if (b == null) return false;
			if (a.Enabled != b.Enabled) return false;
			if (a.Open != b.Open) return false;
			if (a.Selected != b.Selected) return false;

			return true;
		}
		public ISketchItemState State
		{
			// The item's value wins over the default. When the item has none but the defaults do,
			// the default is cloned into the item and the clone is returned, so this getter can
			// write to the item: with item State null and default State present, item.State
			// becomes a copy.
			get
			{
				ISketchItemExtendedProperties fromProperties = null;
				if (m_DefaultProperties != null && m_DefaultProperties.State != null) fromProperties = m_DefaultProperties;

				if (m_ItemProperties != null && m_ItemProperties.State != null) fromProperties = m_ItemProperties;
				if (m_ItemProperties != null && m_ItemProperties.State == null && fromProperties != null && fromProperties.State != null)
				{
					m_ItemProperties.State = fromProperties.State.Clone();
					return m_ItemProperties.State;
				}

				return fromProperties == null ? null : fromProperties.State;
			}
			set
			{
				// Compares against the effective value, default included, so assigning a state
				// equal to the default writes nothing; the comparison may already have cloned the
				// default into the item through the getter. Without extended properties on the
				// item, the value is dropped.
				if (Equals(value, State)) return;

				if (m_ItemProperties != null)
				{
					m_ItemProperties.State = value;
				}
			}
		}
		public ISketchItemImageProperties ImageProperties
		{
			// Unlike State, this falls back to the default without copying it into the item, so
			// the returned object may be the defaults' own.
			get
			{
				ISketchItemExtendedProperties fromProperties = null;
				if (m_DefaultProperties != null && m_DefaultProperties.ImageProperties != null) fromProperties = m_DefaultProperties;
				if (m_ItemProperties != null && m_ItemProperties.ImageProperties != null) fromProperties = m_ItemProperties;

				return fromProperties == null ? null : fromProperties.ImageProperties;
			}
			set
			{

				// There is no equality check: every assignment replaces the item's value, and null
				// lets the default show again.
				if (m_ItemProperties != null)
				{
					m_ItemProperties.ImageProperties = value;
				}
			}
		}

		/// <summary>
		/// Text styles are equal when their HorizontalAlignment matches; that is the only member
		/// compared.
		/// </summary>
		private static bool Equals(ISketchItemTextStyle a, ISketchItemTextStyle b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (a == null) return false;
			if (b == null) return false;
			if (a.HorizontalAlignment != b.HorizontalAlignment) return false;

			return true;
		}
		public ISketchItemTextStyle TextStyle
		{
			get
			{
				ISketchItemExtendedProperties fromProperties = null;
				if (m_DefaultProperties != null && m_DefaultProperties.TextStyle != null) fromProperties = m_DefaultProperties;

				if (m_ItemProperties != null && m_ItemProperties.TextStyle != null) fromProperties = m_ItemProperties;
				if (m_ItemProperties != null && m_ItemProperties.TextStyle == null && fromProperties != null && fromProperties.TextStyle != null)
				{
					m_ItemProperties.TextStyle = fromProperties.TextStyle.Clone();
					return m_ItemProperties.TextStyle;
				}

				return fromProperties == null ? null : fromProperties.TextStyle;
			}
			set
			{
				if (Equals(value, TextStyle)) return;

				if (m_ItemProperties != null)
				{
					// When both objects exist, only HorizontalAlignment is copied into the item's
					// style, keeping the object TxStyle listens to. Null replaces the style, so
					// the default applies again.
					if (m_ItemProperties.TextStyle == null || value == null)
					{
						m_ItemProperties.TextStyle = value;
					}
					else
					{
						m_ItemProperties.TextStyle.HorizontalAlignment = value.HorizontalAlignment;
					}
				}
			}
		}
		public ISketchItemExtraText ExtraText
		{
			get
			{
				ISketchItemExtendedProperties fromProperties = null;
				if (m_DefaultProperties != null && m_DefaultProperties.ExtraText != null) fromProperties = m_DefaultProperties;

				if (m_ItemProperties != null && m_ItemProperties.ExtraText != null) fromProperties = m_ItemProperties;
				if (m_ItemProperties != null && m_ItemProperties.ExtraText == null && fromProperties != null && fromProperties.ExtraText != null)
				{
					m_ItemProperties.ExtraText = fromProperties.ExtraText.Clone();
					return m_ItemProperties.ExtraText;
				}
				return fromProperties == null ? null : fromProperties.ExtraText;
			}
			set
			{
				// There is no equality check. With an existing object, the list is cleared and
				// refilled in place and SelectedItem is copied, so the subscriptions held by
				// ExText stay attached and the list's change events reach ItemsChanged.
				if (m_ItemProperties != null)
				{
					if (m_ItemProperties.ExtraText == null || value == null)
					{
						m_ItemProperties.ExtraText = value;
					}
					else
					{
						m_ItemProperties.ExtraText.ExtraText.Clear();
						foreach (var item in value.ExtraText)
						{
							m_ItemProperties.ExtraText.ExtraText.Add(item);
						}
						m_ItemProperties.ExtraText.SelectedItem = value.SelectedItem;
					}
				}
			}
		}

		/// <summary>
		/// Colours are equal only when all four channels match exactly.
		/// </summary>
		private static bool Equals(ISketchItemColor a, ISketchItemColor b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (a == null) return false;
			if (b == null) return false;
			if (a.Red != b.Red) return false;
			if (a.Green != b.Green) return false;
			if (a.Blue != b.Blue) return false;
			if (a.Alpha != b.Alpha) return false;

			return true;
		}
		public ISketchItemColor Foreground
		{
			// The item's colour wins over the default, with no copy into the item, so this may
			// return the defaults' own object.
			get
			{
				ISketchItemExtendedProperties fromProperties = null;
				if (m_DefaultProperties != null && m_DefaultProperties.Foreground != null) fromProperties = m_DefaultProperties;
				if (m_ItemProperties != null && m_ItemProperties.Foreground != null) fromProperties = m_ItemProperties;

				return fromProperties == null ? null : fromProperties.Foreground;
			}
			set
			{
				// Skips values equal to the effective colour, so setting the default colour on an
				// item without its own colour writes nothing.
				if (Equals(value, Foreground)) return;

				if (m_ItemProperties != null)
				{
					// With an existing colour object, channels are copied in place so the
					// subscription made through FgCol survives. A null value resets the item to
					// the default colour.
					if (m_ItemProperties.Foreground == null || value == null)
					{
						m_ItemProperties.Foreground = value;
					}
					else
					{
						m_ItemProperties.Foreground.Red = value.Red;
						m_ItemProperties.Foreground.Green = value.Green;
						m_ItemProperties.Foreground.Blue = value.Blue;
						m_ItemProperties.Foreground.Alpha = value.Alpha;
					}
				}
			}
		}

		public ISketchItemColor Background
		{
			get
			{
				ISketchItemExtendedProperties fromProperties = null;
				if (m_DefaultProperties != null && m_DefaultProperties.Background != null) fromProperties = m_DefaultProperties;
				if (m_ItemProperties != null && m_ItemProperties.Background != null) fromProperties = m_ItemProperties;

				return fromProperties == null ? null : fromProperties.Background;
			}
			set
			{
				// Follows the same rules as Foreground: an in-place channel copy keeps the BgCol
				// subscription, and null falls back to the default.
				if (Equals(value, Background)) return;

				if (m_ItemProperties != null)
				{
					if (m_ItemProperties.Background == null || value == null)
					{
						m_ItemProperties.Background = value;
					}
					else
					{
						m_ItemProperties.Background.Red = value.Red;
						m_ItemProperties.Background.Green = value.Green;
						m_ItemProperties.Background.Blue = value.Blue;
						m_ItemProperties.Background.Alpha = value.Alpha;
					}
				}
			}
		}
		public ISketchItemLink Link
		{
			get
			{
				ISketchItemExtendedProperties fromProperties = null;
				if (m_DefaultProperties != null && m_DefaultProperties.Link != null) fromProperties = m_DefaultProperties;
				if (m_ItemProperties != null && m_ItemProperties.Link != null) fromProperties = m_ItemProperties;

				return fromProperties == null ? null : fromProperties.Link;
			}
			set
			{
				// The object is replaced with no equality check and no in-place copy.
				if (m_ItemProperties != null)
				{
					m_ItemProperties.Link = value;
				}
			}
		}

		#region Implementation of IChangeable

		/// <summary>
		/// This adapter takes no part in change tracking: every IChangeable member throws
		/// NotSupportedException.
		/// </summary>
		public IChangeable FindTarget(Guid changeIdentifier)
		{
			throw new NotSupportedException();
		}

		public void RefreshIdentification()
		{
			throw new NotSupportedException();
		}

		public IEnumerable<IChangeable> OwnedTargets
		{
			get { throw new NotSupportedException(); }
		}

		public bool Owns(IChangeable target)
		{
			throw new NotSupportedException();
		}

		public Guid ChangeIdentifier
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public IChange BeginChange()
		{
			throw new NotSupportedException();
		}

		public void EndChange(IChange change)
		{
			throw new NotSupportedException();
		}

		public IChange GetRestoreState()
		{
			throw new NotSupportedException();
		}

		#endregion

	
		#region Implementation of ICloneable<ISketchItemExtendedProperties>

		/// <summary>
		/// Clones the item's extended properties only, ignoring DefaultProperties; with no item or
		/// no extended properties, a new ExtendedProperties is returned.
		/// </summary>
		public ISketchItemExtendedProperties Clone()
		{
			if (m_Item != null && m_Item.ExtendedProperties != null)
				return m_Item.ExtendedProperties.Clone();

			return new Model.Basic.ExtendedProperties();
		}

		#endregion

		public System.Windows.Media.Color ForegroundColor
		{
			get { return (System.Windows.Media.Color) GetValue(s_ForegroundColor); }
			set
			{
				SetValue(s_ForegroundColor, value);
				OnPropertyChanged("ForegroundColor");
			}
		}

		public System.Windows.Media.Color BackgroundColor
		{
			get { return (System.Windows.Media.Color) GetValue(s_BackgroundColor); }
			set
			{
				SetValue(s_BackgroundColor, value);
				OnPropertyChanged("BackgroundColor");
			}
		}

		public TextAlignment TextAlignment
		{
			get
			{
				// Falls back to Center if the stored value is not a TextAlignment.
				return GetValue(s_TextAlignment) as TextAlignment? ?? TextAlignment.Center;
			}
			set
			{
				SetValue(s_TextAlignment, value);
				OnPropertyChanged("TextAlignment");
			}
		}
		public System.Windows.Media.Brush ForegroundBrush
		{
			// Builds a new brush on every read. Channels in 0..1 are scaled by 255 and truncated,
			// so 0.5 gives 127 and 1.0 gives 255. Without a foreground, the fallback has red and
			// blue at 0 and green at 1, with alpha left at ItemColor's initial value.
			get
			{
				var color = Foreground;
				if (color == null)
				{
					color = new Model.Basic.ItemColor();
					color.Red=color.Green=color.Blue = 0.0;
					color.Green = 1.0;
				}
				return new System.Windows.Media.SolidColorBrush(
					new System.Windows.Media.Color()
						{
							A = (byte)(color.Alpha * 255.0),
							R = (byte)(color.Red * 255.0),
							G = (byte)(color.Green * 255.0),
							B = (byte)(color.Blue * 255.0),
						});
			}
		}
		public System.Windows.Media.Brush BackgroundBrush
		{
			get
			{
				// Without a background, the fallback sets all three colour channels to 1.0, giving
				// 255 each.
				var color = Background;
				if (color == null)
				{
					color = new Model.Basic.ItemColor();
					color.Red = color.Green = color.Blue = 1.0;
				}
				return new System.Windows.Media.SolidColorBrush(
					new System.Windows.Media.Color()
						{
							A = (byte)(color.Alpha * 255.0),
							R = (byte)(color.Red * 255.0),
							G = (byte)(color.Green * 255.0),
							B = (byte)(color.Blue * 255.0),
						});
			}
		}
		/// <summary>
		/// Moves the PropertyChanged subscription from the previous colour object to the new one,
		/// then recomputes once so a swapped object shows at once. Setting the same object again
		/// returns early without recomputing.
		/// </summary>
		private ISketchItemColor FgCol
		{
			set
			{
				if (ReferenceEquals(value, m_ForegroundColor)) return;
				if (m_ForegroundColor != null)
				{
					m_ForegroundColor.PropertyChanged -= ForegroundColorChanged;
				}
				m_ForegroundColor = value;
				if (m_ForegroundColor != null)
				{
					m_ForegroundColor.PropertyChanged += ForegroundColorChanged;
				}
				ForegroundColorChanged(this, null);
			}
		}
		private void ForegroundColorChanged(object sender, PropertyChangedEventArgs e)
		{
			// Reads the effective Foreground rather than the tracked object, so it also works when
			// called with nothing tracked, as AllPropertiesChanged does.
			OnPropertyChanged("ForegroundBrush");
			var color = Foreground;
			if (color== null)
			{
				 // This fallback zeroes all channels, while ForegroundBrush sets green to 1, so
				 // with no colour set ForegroundColor and ForegroundBrush differ.
				 color = new Model.Basic.ItemColor();
				color.Red = color.Green = color.Blue = 0.0;
			}
			ForegroundColor = new System.Windows.Media.Color()
			                  	{
			                  		A = (byte) (color.Alpha*255.0),
			                  		R = (byte) (color.Red*255.0),
			                  		G = (byte) (color.Green*255.0),
			                  		B = (byte) (color.Blue*255.0),
			                  	};
		}
		private ISketchItemColor BgCol
		{
			set
			{
				if (ReferenceEquals(value, m_BackgroundColor)) return;
				if (m_BackgroundColor != null)
				{
					m_BackgroundColor.PropertyChanged -= BackgroundColorChanged;
				}
				m_BackgroundColor = value;
				if (m_BackgroundColor != null)
				{
					m_BackgroundColor.PropertyChanged += BackgroundColorChanged;
				}
				BackgroundColorChanged(this, null);
			}
		}
		private void BackgroundColorChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged("BackgroundBrush");
			var color = Background;
			if (color == null)
			{
				color = new Model.Basic.ItemColor();
				color.Red = color.Green = color.Blue = 1.0;
			}
			BackgroundColor = new System.Windows.Media.Color()
			                  	{
			                  		A = (byte) (color.Alpha*255.0),
			                  		R = (byte) (color.Red*255.0),
			                  		G = (byte) (color.Green*255.0),
			                  		B = (byte) (color.Blue*255.0),
			                  	};
		}

		/// <summary>
		/// Uses the same subscribe-and-recompute pattern as FgCol, for the text style.
		/// </summary>
		private ISketchItemTextStyle TxStyle
		{
			set
			{
				if (ReferenceEquals(value, m_TextStyle)) return;
				if (m_TextStyle != null)
				{
					m_TextStyle.PropertyChanged -= TextStyleChanged;
				}
				m_TextStyle = value;
				if (m_TextStyle != null)
				{
					m_TextStyle.PropertyChanged += TextStyleChanged;
				}
				TextStyleChanged(this, null);
			}
		}
		/// <summary>
		/// Maps the model alignment into TextAlignment, with Stretch becoming Justify; any other
		/// value leaves TextAlignment unchanged. With no tracked style it returns early and keeps
		/// the last alignment.
		/// </summary>
		private void TextStyleChanged(object sender, PropertyChangedEventArgs e)
		{
			if (m_TextStyle == null) return;
			switch (TextStyle.HorizontalAlignment)
			{
				case HorizontalAlignment.Left:
					TextAlignment = TextAlignment.Left;
					break;
				case HorizontalAlignment.Center:
					TextAlignment = TextAlignment.Center;
					break;
				case HorizontalAlignment.Right:
					TextAlignment = TextAlignment.Right;
					break;
				case HorizontalAlignment.Stretch:
					TextAlignment = TextAlignment.Justify;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// These callbacks run on any value change of the two colour dependency properties and
		/// forward it to PropertyChanged.
		/// </summary>
		private static void OnChangeBackgroundColor(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var properties = d as Properties;
			if (properties == null) return;

			properties.OnPropertyChanged("BackgroundColor");
		}
		private static void OnChangeForegroundColor(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var properties = d as Properties;
			if (properties == null) return;

			properties.OnPropertyChanged("ForegroundColor");
		}

		/// <summary>
		/// Listens to both the object's PropertyChanged and its list's CollectionChanged, since
		/// either alters TextItems, and unsubscribes both from the previous object. Any tracked
		/// object must have a non-null ExtraText list.
		/// </summary>
		private ISketchItemExtraText ExText
		{
			get { return m_ExtraText; }
			set
			{
				if (ReferenceEquals(value, m_ExtraText)) return;
				if (m_ExtraText != null)
				{
					m_ExtraText.PropertyChanged -= ItemsChanged;
					m_ExtraText.ExtraText.CollectionChanged -= ItemsChanged;
				}
				m_ExtraText = value;
				if (m_ExtraText != null)
				{
					m_ExtraText.PropertyChanged += ItemsChanged;
					m_ExtraText.ExtraText.CollectionChanged += ItemsChanged;
				}
				OnPropertyChanged("TextItems");
			}
		}
		private void ItemsChanged(object sender, EventArgs e)
		{
			OnPropertyChanged("TextItems");
		}

		/// <summary>
		/// Lazily yields one TextItem per entry, with its zero-based position and whether it is the
		/// selected one: with SelectedItem 1, the second entry is marked. It yields nothing when
		/// there is no extra text, and ExtraText is read only when enumeration starts.
		/// </summary>
		public IEnumerable<TextItem> TextItems
		{
			get
			{
				var extraText = ExtraText;
				if (extraText != null)
				{
					var index = 0;
					foreach (var item in extraText.ExtraText)
					{
						yield return new TextItem(item, index,
						                          index == extraText.SelectedItem);
						index++;
					}
				}
			}
		}

		public ISketchItem Item
		{
			get { return m_Item; }
			set
			{
				// Detaches from the previous item's extended properties before attaching to the
				// new ones, so forwarded notifications come only from the current item.
				// ExtendedProperties is read only here, so a later replacement of that object on
				// the item is not seen.
				if (ReferenceEquals(m_Item, value)) return;

				m_Item = value;

				if (m_ItemProperties != null)
				{
					m_ItemProperties.PropertyChanged -= ItemPropertyChanged;
					m_ItemProperties = null;
				}

				if (m_Item == null)
				{
					// Even with no item, every name is raised so bindings and trackers fall back
					// to DefaultProperties.
					AllPropertiesChanged();
					return;
				}

				m_ItemProperties = m_Item.ExtendedProperties;
				if (m_ItemProperties != null) m_ItemProperties.PropertyChanged += ItemPropertyChanged;

				AllPropertiesChanged();
			}
		}
		public ISketchItemExtendedProperties DefaultProperties
		{
			get { return m_DefaultProperties; }
			set
			{
				// Changing the defaults re-raises everything because any getter may now resolve to
				// a different value.
				if (ReferenceEquals(value, m_DefaultProperties)) return;

				m_DefaultProperties = value;
				AllPropertiesChanged();
			}
		}

		private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Forwards names unchanged, so a Foreground replaced on the item reaches FgCol through
			// OnPropertyChanged.
			OnPropertyChanged(e.PropertyName);
		}

		/// <summary>
		/// Raising the four tracked names re-points the trackers. The two explicit calls then
		/// recompute the colours even when a tracker's reference did not change, for example when
		/// both old and new items have no foreground and FgCol sees null twice and returns early.
		/// </summary>
		private void AllPropertiesChanged()
		{
			OnPropertyChanged("State");
			OnPropertyChanged("ImageProperties");
			OnPropertyChanged("Foreground");
			OnPropertyChanged("Background");
			OnPropertyChanged("Link");
			OnPropertyChanged("TextStyle");
			OnPropertyChanged("ExtraText");

			ForegroundColorChanged(this,null);
			BackgroundColorChanged(this,null);
		}
	}
}
