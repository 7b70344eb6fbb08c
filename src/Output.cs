using System;
using System.IO;

namespace Beetles
{
    /// <summary>
    /// Text output written to the open file f, or else collected in memory and written to a file in
    /// one go.
    /// </summary>
    public static class Output
    {
        public static StreamWriter f;
        public static string outputString = "";
        /// <summary>
        /// Builds a file name from the current date, time and a description; dots, colons and slashes
        /// are replaced with dashes so the date and time can appear in a file name.
        /// </summary>
        public static string NazevPodleDatumCasPopis(string popis) 
        {
            String s = System.DateTime.Now.ToString() + " " + popis;
            s = s.Replace(".","-");
            s = s.Replace(":","-");
            s = s.Replace("/","-");
            s = Params.OutputPath + s + ".txt";
            return s;
        }
        public static void PripravNaZapis() 
        {
            outputString = "";
        }
        public static void Pridej(string s)
        {
            if (f != null)
                f.Write(s);
            else
                outputString += s;
        }
        public static void ZapisDoSouboru(string nazev)
        {
            if (f == null)
                f = new StreamWriter(nazev);
            f.Write(outputString);
            f.Flush();
            f.Close();
            f = null;
        }
    }

}
