/*
 * Holds the options for a Bing search as WPF dependency properties on a map dependency object, so
 * they can be bound or styled like other map settings. The static constructor registers all four
 * properties with their defaults: 10 results, autocorrect on, a radius of 100.0 and kilometers as
 * the unit. ResultsCount is the only option left visible; the other three can still be read and
 * written but are hidden from the property grid and code completion and marked obsolete.
 * CreateObject lets the base type make new instances of this exact type.
 */
namespace DevExpress.Xpf.Map {
    using System;
    using DevExpress.Map.Native;
    using DevExpress.Xpf.Utils;
    using System.ComponentModel;
    using System.Windows;

    public class BingSearchOptions : MapDependencyObject {
        /// <summary>
        /// Assigned once in the static constructor; the ResultsCount getter and setter go through
        /// it, so the value lives in the dependency property store rather than in a field.
        /// </summary>
        public static readonly DependencyProperty ResultsCountProperty;

        /// <summary>
        /// No range check is applied here, so any int, zero or negative included, is stored as
        /// given; when nothing is set it reads back the default of 10.
        /// </summary>
        [Category("Behavior")]
        public int ResultsCount { get { return (int)GetValue(ResultsCountProperty); } set { SetValue(ResultsCountProperty, value); } }

        #region Obsolete
        /// <summary>
        /// The obsolete keys are still registered with defaults, so the obsolete wrappers below
        /// return a typed value instead of calling GetValue with an unassigned key.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), PreferableMember("BingSearchOptions", "AutocorrectQueryProperty", "DependencyProperty"), Obsolete("Due to changing Bing SOAP API to REST API, several options are not supported now. Please refer to the https://msdn.microsoft.com/en-us/library/cc980922.aspx topic to learn more.")]
        public static readonly DependencyProperty AutocorrectQueryProperty;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), PreferableMember("BingSearchOptions", "SearchRadiusProperty", "DependencyProperty"), Obsolete("Due to changing Bing SOAP API to REST API, several options are not supported now. Please refer to the https://msdn.microsoft.com/en-us/library/cc980922.aspx topic to learn more.")]
        public static readonly DependencyProperty SearchRadiusProperty;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), PreferableMember("BingSearchOptions", "DistanceUnitProperty", "DependencyProperty"), Obsolete("Due to changing Bing SOAP API to REST API, several options are not supported now. Please refer to the https://msdn.microsoft.com/en-us/library/cc980922.aspx topic to learn more.")]
        public static readonly DependencyProperty DistanceUnitProperty;

        /// <summary>
        /// The value is stored and returned like any other dependency property; no code in this
        /// class reads it to shape a request.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), PreferableMember("BingSearchOptions", "AutocorrectQuery", "Boolean"), Obsolete("Due to changing Bing SOAP API to REST API, several options are not supported now. Please refer to the https://msdn.microsoft.com/en-us/library/cc980922.aspx topic to learn more.")]
        public bool AutocorrectQuery { get { return (bool)GetValue(AutocorrectQueryProperty); } set { SetValue(AutocorrectQueryProperty, value); } }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), PreferableMember("BingSearchOptions", "SearchRadius", "Double"), Obsolete("Due to changing Bing SOAP API to REST API, several options are not supported now. Please refer to the https://msdn.microsoft.com/en-us/library/cc980922.aspx topic to learn more.")]
        public double SearchRadius { get { return (double)GetValue(SearchRadiusProperty); } set { SetValue(SearchRadiusProperty, value); } }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), PreferableMember("BingSearchOptions", "DistanceUnit", "DistanceMeasureUnit"), Obsolete("Due to changing Bing SOAP API to REST API, several options are not supported now. Please refer to the https://msdn.microsoft.com/en-us/library/cc980922.aspx topic to learn more.")]
        public DistanceMeasureUnit DistanceUnit { get { return (DistanceMeasureUnit)GetValue(DistanceUnitProperty); } set { SetValue(DistanceUnitProperty, value); } }
        #endregion

        /// <summary>
        /// Each default is written in the registered type, such as 100.0 rather than 100 for the
        /// double radius, because WPF requires the default to match the property type and the
        /// getters' casts depend on it.
        /// </summary>
        static BingSearchOptions() {
            ResultsCountProperty = DependencyPropertyManager.Register("ResultsCount", typeof(int), typeof(BingSearchOptions), new PropertyMetadata(10));
            AutocorrectQueryProperty = DependencyPropertyManager.Register("AutocorrectQuery", typeof(bool), typeof(BingSearchOptions), new PropertyMetadata(true));
            SearchRadiusProperty = DependencyPropertyManager.Register("SearchRadius", typeof(double), typeof(BingSearchOptions), new PropertyMetadata(100.0));
            DistanceUnitProperty = DependencyPropertyManager.Register("DistanceUnit", typeof(DistanceMeasureUnit), typeof(BingSearchOptions), new PropertyMetadata(DistanceMeasureUnit.Kilometer));
        }

        /// <summary>
        /// Gives the base type a new instance when it needs one, so objects it creates are
        /// BingSearchOptions and not the base type.
        /// </summary>
        protected override MapDependencyObject CreateObject() {
            return new BingSearchOptions();
        }
    }
}
