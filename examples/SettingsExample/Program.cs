/*
 * Command-line front end to Settings. With exactly seven arguments and "change" in second place,
 * it edits one XML value in place and prints the file. Otherwise it reads the file, prints every
 * public property of Settings, and writes back any Name=value pairs it was given.
 */
using System;
using SettingsManager;

namespace SettingsExample
{
    // Usage: SettingsExample.exe <file> [Name=value ...]
    //        SettingsExample.exe <file> change <xpath> <attrName> <attrValue> <name> <newValue>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: SettingsExample <file> [Name=value ...] | <file> change <xpath> <attrName> <attrValue> <name> <newValue>");
                return 1;
            }
            // Any argument count other than seven falls through to the Name=value path, even when
            // the second argument is "change".
            if (args.Length == 7 && args[1] == "change")
            {
                Settings.ChangeXmlValue(args[0], args[2], args[3], args[4], args[5], args[6]);
                Console.WriteLine(System.IO.File.ReadAllText(args[0]));
                return 0;
            }
            var settings = new Settings();
            settings.ReadFromXml(args[0]);
            foreach (var property in typeof(Settings).GetProperties())
                Console.WriteLine("{0} = {1}", property.Name, property.GetValue(settings));
            if (args.Length > 1)
            {
                for (var i = 1; i < args.Length; i++)
                {
                    // The limit of 2 keeps any later '=' in the value, so "Url=a=b" gives Url and
                    // "a=b"; an argument with no '=' passes null.
                    var pair = args[i].Split(new[] { '=' }, 2);
                    settings.SetValue(pair[0], pair.Length > 1 ? pair[1] : null);
                }
                settings.WriteXml(args[0]);
                Console.WriteLine("written to " + args[0]);
            }
            return 0;
        }
    }
}
