/*
 * Reads Test.txt from the process working directory when the component starts and drops every line
 * that contains a ToSkip phrase. The remaining lines are treated as repeating groups of three: the
 * first is a name, the second a price, and the third is discarded. Names and prices are then
 * paired as tab-separated rows and written to the console in one log entry.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class FormatAndroidSubscriptionDataBehaviour : MonoBehaviour
{
    /// <summary>
    /// A line is dropped if it contains any of these phrases anywhere in it, matched
    /// case-sensitively.
    /// </summary>
    private List<string> ToSkip = new List<string>(new string[] { "Hover over", "arrow_drop_down", "Other countries", "info_outline" });

    private List<string> Names = new List<string>();
    private List<string> Prices = new List<string>();
    void Start()
    {
        FormatSubscriptionsFileData();
    }

    private void FormatSubscriptionsFileData()
    {
        string textFileToRead = "Test.txt";
        if (!string.IsNullOrWhiteSpace(textFileToRead))
        {
            if (File.Exists(textFileToRead))
            {
                using (StreamReader sr = new StreamReader(textFileToRead))
                {
                    string line;
                    int counter = 0;
                    // Read lines from the file until the end of
                    // the file is reached.
                    while ((line = sr.ReadLine()) != null)
                    {
                        bool canAdd = true;
                        foreach (string toSkip in ToSkip)
                        {
                            if (line.Contains(toSkip))
                            {
                                canAdd = false;
                            }
                        }

                        if (canAdd)
                        {
                            // counter advances only for kept lines, so skipped lines don't shift
                            // the grouping; kept lines "A", "9.99", "x", "B" give Names A, B and
                            // Prices 9.99.
                            if (counter % 3 == 0)
                            {
                                Names.Add(line);
                            }
                            else if (counter % 3 == 1)
                            {
                                Prices.Add(line);
                            }

                            counter++;
                        }
                    }
                }
            }
        }

        string result = "";
        // Stops at the shorter list, so a name with no price is left out; with no file the log is
        // empty.
        for (int i = 0; i < Names.Count && i < Prices.Count; i++)
        {
            result += Names[i] + "\t" + Prices[i] + "\n";
        }

        Debug.Log(result);
    }
    // Update is called once per frame
    void Update()
    {

    }
}
