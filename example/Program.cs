/*
 * Writes a small two-column report into a new workbook through OOXmlSsdLib and prints each call's
 * return value. If a template path is given, it then edits that Word file's first table through
 * OOXmlWpdLib. Each library object is created or opened, edited, saved with UpdateSave and then
 * closed. Some calls go through the class instead of the instance.
 */
using System;
using System.IO;
using OOXML_SSD_LIB;
using OOXML_WPD_LIB;

// Shows the calls a program makes: fills in a new Excel report and, when given, a Word template in place.
// usage: mono Example.exe OUT.xlsx [TEMPLATE.docx [IMAGE]]
class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine("usage: mono Example.exe OUT.xlsx [TEMPLATE.docx [IMAGE]]");
            // Exit code 1 is returned only when the output path is missing; every other run
            // returns 0, whatever the library calls return.
            return 1;
        }

        var ssd = new OOXmlSsdLib();
        Console.WriteLine("Create: " + ssd.Create(args[0]));
        Console.WriteLine("AddWorksheet: " + ssd.AddWorksheet("Report"));
        ssd.SetValue(1, 1, "Monthly report", 0, -1);
        ssd.SetValue(1, 2, "Name", 0, -1);
        ssd.SetValue(2, 2, "Amount", 0, -1);
        string[] names = { "Apples", "Pears", "Plums" };
        double[] amounts = { 1200.5, 830, 47.25 };
        // The second argument runs from 3 to 5 (i = 0 gives 3, i = 2 gives 5), after the 1 and 2
        // used for the title and header.
        for (int i = 0; i < names.Length; i++)
        {
            ssd.SetValue(1, i + 3, names[i], 0, -1);
            ssd.SetValue(2, i + 3, amounts[i], 1, -1);
            Console.WriteLine("SetNumberFormat: " + ssd.SetNumberFormat(2, i + 3, 4));
        }
        for (int col = 1; col <= 2; col++)
            Console.WriteLine("SetFont: " + ssd.SetFont(col, 2, "DejaVu Sans", 11, "FF000000", true, false));
        Console.WriteLine("SetBorder: " + ssd.SetBorder(1, 2, 12, "FF000000", 12, "FF000000", 0, "", 0, "", 0, "", 0, ""));
        Console.WriteLine("SetFill: " + ssd.SetFill(1, 2, 1, "FFDDEEFF"));
        Console.WriteLine("SetMergeCell: " + OOXmlSsdLib.SetMergeCell(1, 1, 2, 1, true));
        Console.WriteLine("ConvertXlsxToCsv: " + OOXmlSsdLib.ConvertXlsxToCsv(args[0], Path.ChangeExtension(args[0], ".csv"), ",", 5));
        Console.WriteLine("UpdateSave: " + ssd.UpdateSave());
        ssd.Close();

        // The Word step runs only when a template path follows the output path.
        if (args.Length > 1)
        {
            var wpd = new OOXmlWpdLib();
            Console.WriteLine("Open: " + wpd.Open(args[1], true));
            Console.WriteLine("SelectTable: " + wpd.SelectTable(1));
            Console.WriteLine("SetStringValue: " + wpd.SetStringValue(1, 1, "Monthly report"));
            Console.WriteLine("InsertRow: " + OOXmlWpdLib.InsertRow(2, 1));
            // The image substitution needs a third argument.
            if (args.Length > 2)
                Console.WriteLine("SubstitutionOfImage: " + OOXmlWpdLib.SubstitutionOfImage("", args[2], 2, 1, 1));
            Console.WriteLine("UpdateSave: " + wpd.UpdateSave());
            wpd.Close();
        }
        return 0;
    }
}
