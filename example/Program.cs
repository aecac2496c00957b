/*
 * Loads Style.xml against AppSchema.xml from the application's base directory, edits a few
 * settings, alternate texts and report definitions through IStyleModel, prints the changed paths,
 * and saves the result to Saved.xml. Each step runs once, in order, on the one model that
 * LoadStyleTemplate returns.
 */
using System;
using System.IO;
using System.Linq;
using Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models;

namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Example
{
    /// <summary>
    /// Opens the example style as the control panel does, edits it and saves it to Saved.xml.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            IStyleModel model = StyleModelFactory.LoadStyleTemplate(
                Path.Combine(folder, "Style.xml"), Path.Combine(folder, "AppSchema.xml"), "PLANT");
            Console.WriteLine("{0}: scale {1}", model.Name, model["Drawing.Scale"]);

            model.GetStyleProperty("Drawing.Sheets").Value = 3;

            AText cutPiece = model.GetAText(2);
            cutPiece.Text = "CUT PIECE 1";
            Console.WriteLine("{0}: {1}", cutPiece.DisplayName, cutPiece.Text);
            cutPiece.RemoveText();

            ReportDefinition material = model.GetReportDefinition("Material");
            material.IsEnabled = true;
            material.Append = true;
            Console.WriteLine("{0}: {1}", material.DisplayName, material.FileType);

            ReportDefinition neutral = model.GetReportDefinition("Neutral");
            // First throws InvalidOperationException when SortedColumns is empty.
            StyleNode lineNumber = neutral.SortedColumns.First();
            // Reads the column's width and writes it back 4 larger, so a width of 10 becomes 14.
            neutral.SetWidth(lineNumber, neutral.GetWidth(lineNumber) + 4);
            neutral.RemoveColumn("NOMINAL-SIZE");

            foreach (string path in model.ChangedProperties)
            {
                Console.WriteLine("changed {0}", path);
            }
            Console.WriteLine("valid: {0}", model.Export());
            // Combining with the base directory puts Saved.xml in the application's base
            // directory, not in the current working directory.
            model.SaveTo(Path.Combine(folder, "Saved.xml"));
        }
    }
}
