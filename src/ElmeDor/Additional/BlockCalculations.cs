/*
 * Parses and rebuilds the backslash-separated connector strings of a block and sizes the block
 * from them. GetConnectors splits a string into Connector items through the layer table from
 * GetLayers and drops items whose layer is not among the requested types. It then passes the list
 * to CheckForSequence, which folds runs of single connectors with consecutively numbered
 * descriptions into one ranged item. GetConnectorsStringFromList goes the other way, expanding
 * ranges that start above 1 back into numbered single entries. GetConnectorsQuantity reads a
 * Quantity such as "4" or "5-7" and is shared by the height and drawing code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ElmeDor.Additional
{
    public static class BlockCalculations
    {
        /// <summary>
        /// Both paths are computed once, on first use of the class, from the shared database path
        /// current at that moment.
        /// </summary>
        public static string _layersPath = Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Settings", "Layers.txt");
        public static string _layersFolderPath = Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Settings");
        /// <summary>
        /// For "VideoD:2_BNC(SDI In\AudioA:1_XLR(Mic" the matches are "VideoD:2_BNC(SDI In\" and
        /// "AudioA:1_XLR(Mic". An entry needs the colon, the digits, the underscore and the opening
        /// parenthesis to be matched.
        /// </summary>
        private static Regex _connectorsRegex = new Regex(@"(([^\\:]+)(:)(\d+)(_)((^$)|([^(]*))?([(])(.[^\\]*)?([\\])?)");
        // second group = layer, 4 = quantity, 6 = type, 10 = description

        public static Dictionary<string, string> GetLayers()
        {
            // Keys are display names and values are the codes written in connector strings. The
            // fourteen built-in entries are added first, so a file line equal to a built-in name
            // is skipped.
            var d = new Dictionary<string, string>();
            d.Add("Digital Video", "VideoD");
            d.Add("Analog Video", "VideoA");
            d.Add("Digital Audio", "AudioD");
            d.Add("Analog Audio", "AudioA");
            d.Add("LAN", "LAN");
            d.Add("Control", "CTRL");
            d.Add("Syncronization", "Sync");
            d.Add("Power", "PWR");
            d.Add("Fiber", "Fibre");
            d.Add("Data", "Data");
            d.Add("PoE", "PoE");
            d.Add("Radio Frequency", "RF");
            d.Add("Hybrid", "Hybrid");
            d.Add("Intercom", "Intercom");

            // The folder and an empty file are created on first use so that the read below has a
            // file to open.
            if (!Directory.Exists(_layersFolderPath))
                Directory.CreateDirectory(_layersFolderPath);

            if (!File.Exists(_layersPath))
            {
                File.Create(_layersPath).Close();
            }

            string[] lines = File.ReadAllLines(_layersPath);
            foreach (var item in lines)
            {
                try
                {
                    if (item == "")
                        continue;
                    // A custom layer from the file maps to itself, so its name doubles as its
                    // code.
                    if (!d.ContainsKey(item)) d.Add(item, item);
                }
                catch { }
            }

            return d;
        }

        static string numberedDescriptionRegex = @"(.+)( )(\d+)(.*)";
        static string quantityRegex = @"(\d+)(-)?(\d+)?";

        public static List<Connector> GetConnectors(string connectors, List<string> typesOfSignal)
        {
            // Each call rereads the layer file through GetLayers.
            var layers = GetLayers();
            List<Connector> _inputElements = new List<Connector>();

            // Null or empty input returns an empty list without going through CheckForSequence.
            if (string.IsNullOrEmpty(connectors))
            {
                return _inputElements;
            }

            if (_connectorsRegex.IsMatch(connectors))
            {
                var matches = _connectorsRegex.Matches(connectors);
                foreach (Match match in matches)
                {
                    var matc = _connectorsRegex.Match(match.Value);
                    Connector Inp = new Connector();
                    // The layer is found by its code, so "VideoD" becomes "Digital Video". An
                    // unknown code yields the default pair, whose Key is null, which the branch
                    // below handles.
                    Inp.Layer = layers.FirstOrDefault(x => x.Value == matc.Groups[2].Value).Key;
                    if(Inp.Layer == null)
                    {
                        // заполняем несуществующий слой
                        Inp.Layer = matc.Groups[2].Value;
                        Layers.Layers.CreateLayer(matc.Groups[2].Value);
                    }

                    Inp.Quantity = matc.Groups[4].Value;
                    Inp.ConnectorInfo = matc.Groups[6].Value;
                    Inp.Description = matc.Groups[10].Value;

                    // This combination marks a blank slot; CanvasClass gives it a row but draws
                    // nothing in it.
                    if (Inp.Layer == "Analog Audio" && Inp.Quantity == "1" && Inp.Description == "SPACE" && Inp.ConnectorInfo == "SPACE")
                    {
                        Inp.IsEmpty = true;
                    }

                    // An empty filter keeps every item; otherwise the filter is compared with the
                    // display name held in Layer, not with the code.
                    if (typesOfSignal.Count == 0)
                    {
                        _inputElements.Add(Inp);
                    }
                    else
                    {
                        if (typesOfSignal.Contains(Inp.Layer))
                            _inputElements.Add(Inp);
                    }
                }
            }
            // Filtering happens before merging, so runs are built only from the items kept.
            _inputElements = CheckForSequence(_inputElements);
            return _inputElements;
        }

        public static string GetConnectorsStringFromList(List<Connector> list)
        {
            List<string> _outPutString = new List<string>();
            // Layer display names are turned back into the codes written in the string through
            // this map.
            var layers = Layers.Layers.GetLayers();
            foreach (var item in list)
            {
                if (!item.Visible) continue;
                int startNumber;
                // Quantity "3" gives c 3 and start 1 and is written as one entry "...:3_...".
                // Quantity "5-7" gives c 3 and start 5 and is written as three single entries
                // whose descriptions end in "05", "06" and "07"; GetConnectors merges these back
                // into "5-7". A range starting at 1, such as "1-3", is written as one entry of 3
                // with the bare description.
                int c = GetConnectorsQuantity(item.Quantity, out startNumber);
                if (startNumber == 1)
                {
                    var str = $"{layers[item.Layer]}:{c}_{item.ConnectorInfo}({item.Description}";
                    _outPutString.Add(str);
                    continue;
                }
                for (int i = startNumber; i < startNumber + c; i++)
                {
                    var str = $"{layers[item.Layer]}:{1}_{item.ConnectorInfo}({item.Description + " " + i.ToString("D2")}";
                    _outPutString.Add(str);
                }
            }
            // Entries are joined with a backslash, the separator the connector regex expects. With
            // nothing visible, the result is the literal "No".
            string _result = _outPutString.Count > 0 ? string.Join("\\", _outPutString.ToArray()) : "No";
            return _result;
        }

        public static List<Connector> CheckForSequence(List<Connector> ls)
        {
            List<Connector> _output = new List<Connector>();
            // Holds the indexes of items already absorbed into an earlier run; the outer loop
            // skips them.
            List<int> elementsToDelete = new List<int>();
            for (int j = 0; j < ls.Count; j++)
            {
                if (elementsToDelete.Contains(j)) continue;
                var startIns = ls[j];
                string bottom = "";
                string top = "";

                // numberedDescriptionRegex takes the last space followed by digits: group 1 is the
                // prefix, group 3 is the number and group 4 is any text after it.
                if (Regex.IsMatch(startIns.Description, numberedDescriptionRegex) && startIns.Quantity == "1")
                {
                    var startStep = Convert.ToInt16(Regex.Match(startIns.Description, numberedDescriptionRegex).Groups[3].Value);
                    bottom = startStep.ToString();
                    // i is the offset the next item's number must be from the start number to
                    // continue the run.
                    int i = 1;
                    for (int j2 = j + 1; j2 < ls.Count; j2++)
                    {
                        var next = ls[j2];
                        if (Regex.IsMatch(next.Description, numberedDescriptionRegex))
                        {
                            var c = Regex.Match(startIns.Description, numberedDescriptionRegex).Groups;
                            // This check reads the start item, so a start description with text
                            // after its number never forms a run.
                            if (!string.IsNullOrEmpty(c[4].Value.ToString()))
                            {
                                break;
                            }

                            var nextValue = Convert.ToInt16(Regex.Match(next.Description, numberedDescriptionRegex).Groups[3].Value);
                            // The run ends at the first item that does not follow on: a gap in the
                            // numbering, another type, layer, prefix or suffix, or several connectors.
                            if (nextValue == startStep + i && next.Quantity == "1" &&
                                startIns.ConnectorInfo == next.ConnectorInfo &&
                                startIns.Layer == next.Layer &&
                                Regex.Match(startIns.Description, numberedDescriptionRegex).Groups[1].Value == Regex.Match(next.Description, numberedDescriptionRegex).Groups[1].Value &&
                                Regex.Match(startIns.Description, numberedDescriptionRegex).Groups[4].Value == Regex.Match(next.Description, numberedDescriptionRegex).Groups[4].Value)
                            {

                                top = nextValue.ToString();
                                elementsToDelete.Add(j2);
                            }
                            else break;
                        }
                        else
                        {
                            break;
                        }
                        i++;
                    }
                    // A lone numbered item leaves top empty and passes through unchanged.
                    if (!string.IsNullOrEmpty(bottom) && !string.IsNullOrEmpty(top))
                    {
                        // The merged item takes its position fields from the first item of the
                        // run; IsEmpty keeps its default false.
                        Connector newCon = new Connector();
                        newCon.Quantity = bottom + "-" + top;
                        newCon.Visible = startIns.Visible;
                        newCon.Description = Regex.Match(startIns.Description, numberedDescriptionRegex).Groups[1].Value;
                        newCon.ConnectorInfo = startIns.ConnectorInfo;
                        newCon.ConnectorY = startIns.ConnectorY;
                        newCon.Index = startIns.Index;
                        newCon.Layer = startIns.Layer;
                        _output.Add(newCon);
                    }
                    else
                        _output.Add(ls[j]);
                }
                else
                    _output.Add(ls[j]);
            }
            return _output;
        }



        /// <summary>
        /// Sums each side's Quantity parsed as a plain integer and returns the larger sum times 4
        /// plus 8. For example, 3 inputs and 5 outputs give 28.
        /// </summary>
        public static double BlockHeight(List<Connector> listIns, List<Connector> listOuts)
        {
            int sumIn = listIns.Sum(x => Convert.ToInt32(x.Quantity));
            int sumOut = listOuts.Sum(x => Convert.ToInt32(x.Quantity));
            return sumIn < sumOut ? sumOut * 4 + 8 : sumIn * 4 + 8;
        }

        /// <summary>
        /// Returns the larger number of slot rows among visible items, counting ranges through
        /// GetConnectorsQuantity. Inputs "1-4" and "2" give 6 and outputs "3" give 3, so the result
        /// is 6; CanvasDraw uses it as its row count.
        /// </summary>
        public static double BlockHeight(List<Connector> listIns, List<Connector> listOuts, bool Quantity)
        {
            int sumIn = listIns.Where(x => x.Visible).Sum(x => GetConnectorsQuantity(x.Quantity));
            int sumOut = listOuts.Where(x => x.Visible).Sum(x => GetConnectorsQuantity(x.Quantity));
            return sumIn < sumOut ? sumOut : sumIn;
        }

        /// <summary>
        /// Reads the first number or range in the string. "4" gives 4 with startNumber 1, "5-7"
        /// gives 3 with startNumber 5, and "7-5" also gives 3 but with startNumber 7. Null, empty
        /// or digit-free input gives 0 with startNumber 1.
        /// </summary>
        public static int GetConnectorsQuantity(string connector, out int startNumber)
        {
            int quantity = 0;
            startNumber = 1;
            if (!string.IsNullOrEmpty(connector))
            {
                Match match = Regex.Match(connector, quantityRegex);
                if (Regex.IsMatch(connector, quantityRegex))
                {
                    if (match.Groups[3].Value == "")
                    {
                        quantity = Convert.ToInt32(match.Groups[1].Value);
                    }
                    else
                    {
                        quantity = Math.Abs(Convert.ToInt32(match.Groups[3].Value) - Convert.ToInt32(match.Groups[1].Value)) + 1;
                        startNumber = Convert.ToInt32(match.Groups[1].Value);
                    }
                }
            }
            return quantity;
        }
        /// <summary>
        /// Gives the same count as the overload above, without the start number.
        /// </summary>
        public static int GetConnectorsQuantity(string connector)
        {
            int quantity = 0;
            if (!string.IsNullOrEmpty(connector))
            {
                Match match = Regex.Match(connector, quantityRegex);
                if (Regex.IsMatch(connector, quantityRegex))
                {
                    if (match.Groups[3].Value == "")
                    {
                        quantity = Convert.ToInt32(match.Groups[1].Value);
                    }
                    else
                    {
                        quantity = Math.Abs(Convert.ToInt32(match.Groups[3].Value) - Convert.ToInt32(match.Groups[1].Value)) + 1;
                    }
                }
            }
            return quantity;
        }

    }
}
