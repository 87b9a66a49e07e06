// Stand-in for the host library's models: server items and groups, translations, helpers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using PanaceaLib.Multilinguality;

namespace PanaceaLib
{
    [DataContract]
    public class ServerItem : INotifyPropertyChanged
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        [IsTranslatable]
        public string Name { get; set; }

        /// <summary>A name made by the plug-in itself (Back, Favorites, ...), translated when shown.</summary>
        public TranslatableObject CustomName { get; set; }

        [DataMember(Name = "thumbnail")]
        public Thumbnail ImgThumbnail { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString() => CustomName?.ToString() ?? Name;
    }

    [DataContract]
    public class ServerGroupItem : ServerItem
    {
        /// <summary>"name" -> language -> translated text.</summary>
        public Dictionary<string, Dictionary<string, object>> Translations { get; set; }

        public bool IsChecked { get; set; }
    }

    [DataContract]
    public class ItemPriority
    {
        [DataMember(Name = "item")]
        public virtual ServerItem Item { get; set; }
    }

    [DataContract]
    public class Thumbnail
    {
        [DataMember(Name = "image")]
        public string Image { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>Marks a page that the host animates in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AnimatableAttribute : Attribute
    {
    }

    /// <summary>An ObservableCollection that may be filled from any thread: changes go through the UI dispatcher.</summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        public AsyncObservableCollection()
        {
        }

        public AsyncObservableCollection(IEnumerable<T> items) : base(items ?? new T[0])
        {
        }

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                base.OnCollectionChanged(e);
            else
                dispatcher.Invoke(() => base.OnCollectionChanged(e));
        }
    }

    public class WebClientEx : WebClient
    {
        /// <summary>Downloads an XML document.</summary>
        public async Task<XDocument> Fetch(string url)
        {
            return XDocument.Parse(await DownloadStringTaskAsync(url));
        }
    }

    public static class StringExtensions
    {
        public static string Truncate(this string value, int length)
        {
            return value == null || value.Length <= length ? value : value.Substring(0, length);
        }
    }

    public class Translation
    {
        public string Id { get; set; }
        public string Trans { get; set; }
    }

    public static partial class Utils
    {
        /// <summary>Language -> plug-in -> translations, as the host loads them.</summary>
        public static class Dictionary
        {
            public static Dictionary<string, Dictionary<string, List<Translation>>> translations = new Dictionary<string, Dictionary<string, List<Translation>>>();
        }
    }
}

namespace PanaceaLib.Multilinguality
{
    public class Translator
    {
        private readonly string _plugin;

        public Translator(string plugin)
        {
            _plugin = plugin;
        }

        /// <summary>The text in the current UI language, or the text itself when there is no translation.</summary>
        public string Translate(string text)
        {
            Dictionary<string, List<Translation>> language;
            List<Translation> translations;
            if (Utils.Dictionary.translations.TryGetValue(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, out language)
                && language.TryGetValue(_plugin, out translations))
                return translations.Find(t => t.Id == text)?.Trans ?? text;
            return text;
        }
    }

    public class TranslatableObject
    {
        private readonly string _text;
        private readonly Translator _translator;

        public TranslatableObject(string text, Translator translator)
        {
            _text = text;
            _translator = translator;
        }

        public override string ToString() => _translator.Translate(_text);
    }

    /// <summary>Marks a text property that the host translates, cut to the given length.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IsTranslatableAttribute : Attribute
    {
        public IsTranslatableAttribute(int length = 0)
        {
            Length = length;
        }

        public int Length { get; }
    }
}
