/*
 * A signal-strength control with an unsigned RatingValue that defaults to 0, plus a converter that
 * picks a brush for each bar. The converter parameter is that bar's threshold, so a bar is lit
 * only while the rating exceeds it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using SimpleWifi;

namespace PanaceaSupportSystem.Controls
{
	/// <summary>
	/// Interaction logic for SignalStrengthControl.xaml
	/// </summary>
	public partial class SignalStrengthControl : UserControl
	{
		public static readonly DependencyProperty RatingValueProperty = DependencyProperty.Register("RatingValue",
			typeof(uint), typeof(SignalStrengthControl),
			new PropertyMetadata((uint) 0));

		public SignalStrengthControl()
		{
			InitializeComponent();
		}

		public uint RatingValue
		{
			get => (uint) GetValue(RatingValueProperty);
			set => SetValue(RatingValueProperty, value);
		}
	}

	public class RatingConverter : IValueConverter
	{
		public Brush OnBrush { get; set; }
		public Brush OffBrush { get; set; }

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			uint selectedValue = 0;
			var number = 0;
			Console.WriteLine(value.ToString());
			// Example: with value 3, parameter "2" gives OnBrush and parameter "3" gives OffBrush;
			// a value or parameter that does not parse gives Transparent.
			if (uint.TryParse(value.ToString(), out selectedValue) && int.TryParse(parameter.ToString(), out number))
			{
				if (selectedValue > number)
					return OnBrush;
				return OffBrush;
			}

			return Brushes.Transparent;
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			// The conversion is one-way; the brush cannot be turned back into a rating.
			throw new NotSupportedException();
		}
	}
}
