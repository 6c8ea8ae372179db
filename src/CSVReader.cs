using System;
using System.IO;

/// <summary>
/// Reads a CSV file line by line. Each line comes back whole as element 0; the caller splits the
/// columns itself.
/// </summary>
public class CSVReader : IDisposable
{
    private StreamReader reader;

    public CSVReader(string path)
    {
        reader = new StreamReader(path, true);
    }

    /// <summary>
    /// The next line of the file, null at its end.
    /// </summary>
    public string[] GetCSVLine()
    {
        string line = reader.ReadLine();
        if (line == null)
            return null;
        return new string[] { line };
    }

    public void Dispose()
    {
        reader.Dispose();
    }
}
