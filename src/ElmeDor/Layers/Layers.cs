/*
 * Builds a table from layer names to short codes, made of fourteen built-in entries plus custom
 * names stored one per line in Layers.txt under the shared database's Settings folder, and turns a
 * layer name into a number. GetLayerNumber reads the table through GetLayers. If the name is
 * unknown, it appends it through CreateLayer and reads the table again. Built-in codes map to
 * 0–13, and custom names map to 14 onward by their position in the file. Both the reader and the
 * writer create the folder and an empty file when they are absent, so no setup call is needed
 * first.
 */
using System.Linq;
using DocumentFormat.OpenXml.Vml.Spreadsheet;
using Console = System.Console;
using System.Collections.Generic;
using System;
using System.IO;

namespace ElmeDor.Layers
{
    public static class Layers
    {
        /// <summary>
        /// Both paths are computed once, when the class is first used, so a later change of the
        /// current shared database does not move them.
        /// </summary>
        public static string _layersPath = Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Settings", "Layers.txt");
        public static string _layersFolderPath = Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Settings");
        public static Dictionary<string, string> GetLayers()
        {
            Dictionary<string, string> colors = new Dictionary<string, string>();
            colors.Add("Digital Video", "VideoD");
            colors.Add("Analog Video", "VideoA");
            colors.Add("Digital Audio", "AudioD");
            colors.Add("Analog Audio", "AudioA");
            colors.Add("LAN", "LAN");
            colors.Add("Control", "CTRL");
            colors.Add("Syncronization", "Sync");
            colors.Add("Power", "PWR");
            colors.Add("Fiber", "Fibre");
            colors.Add("Data", "Data");
            colors.Add("PoE", "PoE");
            colors.Add("Radio Frequency", "RF");
            colors.Add("Hybrid", "Hybrid");
            colors.Add("Intercom", "Intercom");
            if (!Directory.Exists(_layersFolderPath))
                Directory.CreateDirectory(_layersFolderPath);
            if (!File.Exists(_layersPath))
            {
                File.Create(_layersPath).Close();
            }
            string[] layersFile = File.ReadAllLines(_layersPath);
            foreach (string layer in layersFile)
            {
                try
                {
                    if (layer == "") { continue; };
                    // Repeated file lines, and lines equal to a built-in display name, are
                    // skipped, so a built-in name keeps its short code.
                    if (!colors.ContainsKey(layer))
                    {
                        colors.Add(layer, layer);
                    }
                }
                catch { }
            }
            // A single-space line can get past the blank check above, so it is removed here along
            // with any empty key.
            colors.Remove(" ");
            colors.Remove("");
            return colors;
        }


        public static void CreateLayer(string layerName)
        {
            if (!Directory.Exists(_layersFolderPath))
                Directory.CreateDirectory(_layersFolderPath);
            if (!File.Exists(_layersPath))
            {
                File.Create(_layersPath).Close();
            }
            // Appends without checking for duplicates; GetLayerNumber only calls this after the
            // name is missing from the table.
            File.AppendAllLines(_layersPath, new List<string> { layerName });
        }
        public static int GetLayerNumber(string lay)
        {
            Dictionary<string, string> keyValues = GetLayers();
            if (!keyValues.ContainsKey(lay))
            {
                CreateLayer(lay);
                keyValues = GetLayers();
            }
            string temp = "";
            keyValues.TryGetValue(lay, out temp);
            // TryGetValue leaves temp null for names GetLayers drops, such as "" or " ". Those
            // names are still appended to the file, and the method then returns -1.
            if (temp == null) return -1;
            if (temp.Equals("VideoD"))
                return 0;
            if (temp.Equals("VideoA"))
                return 1;
            if (temp.Equals("AudioD"))
                return 2;
            if (temp.Equals("AudioA"))
                return 3;
            if (temp.Equals("LAN"))
                return 4;
            if (temp.Equals("CTRL"))
                return 5;
            if (temp.Equals("Sync"))
                return 6;
            if (temp.Equals("PWR"))
                return 7;
            if (temp.Equals("Fibre"))
                return 8;
            if (temp.Equals("Data"))
                return 9;
            if (temp.Equals("PoE"))
                return 10;
            if (temp.Equals("RF"))
                return 11;
            if (temp.Equals("Hybrid"))
                return 12;
            if (temp.Equals("Intercom"))
                return 13;
            string[] layersFile = File.ReadAllLines(_layersPath);
            // Distinct keeps the first occurrence and the file order, and blank lines still count
            // here. For example, a file of "Rigging", "", "Truss" gives Truss 14 + 2 = 16.
            List<string> uniqueLayers = layersFile.Distinct().ToList();
            for (int i = 14; i < uniqueLayers.Count() + 14; i++)
            {
                try
                {
                    if (temp.Equals(uniqueLayers[i - 14]))
                    {
                        return i;
                    }
                }
                catch { return 0; };
            }
            return 0;
        }
    }
}
