/*
 * Holds every simulation setting as a static field and moves these settings to and from text lines
 * of the form "#name = value". ReadOrWrite is the one table linking names to fields: in write mode
 * it emits every parameter through Output, in read mode it assigns the field whose name matches
 * the parsed line. Saving collects text in Output's in-memory buffer, so Output.f must be null for
 * SaveToString to return the text. Loading splits a string or a file into lines and passes each
 * one to ZpracujRadek, which skips lines that do not start with '#'.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Beetles
{
    public static class Params
    {
        public static void WriteParam(string name, object par)
        {
            // The name is right-aligned in 35 characters, so "MaxStates" becomes '#', 26 spaces,
            // the name and " = 1" plus a newline. Values are formatted with the current culture,
            // as Double.Parse reads them, and booleans come out as "True" or "False".
            Output.Pridej(String.Format("#{0,35} = {1}\n", name, par.ToString()));
        }
        /// <summary>
        /// The pattern shared by all four typed helpers: in write mode the value is emitted; in
        /// read mode the field is assigned only when sname equals name exactly, case included, and
        /// nacten is set so ReadOrWrite can tell the line matched. A malformed number throws
        /// FormatException to the loader.
        /// </summary>
        public static void iReadOrWriteOneParameter(bool InOut, string sname, string svalue, string name, ref int par)
        {
            if (InOut)
                WriteParam(name, par);
            else if (sname == name)
            {
                par = int.Parse(svalue);
                nacten = true;
            }
        }
        public static void dReadOrWriteOneParameter(bool InOut, string sname, string svalue, string name, ref double par)
        {
            if (InOut)
                WriteParam(name, par);
            else if (sname == name)
            {
                par = Double.Parse(svalue);
                nacten = true;
            }
        }
        /// <summary>
        /// String values are taken as they stand once ReadOrWrite has trimmed them, so they may be
        /// empty.
        /// </summary>
        public static void sReadOrWriteOneParameter(bool InOut, string sname, string svalue, string name, ref string par)
        {
            if (InOut)
                WriteParam(name, par);
            else if (sname == name)
            {
                par = svalue;
                nacten = true;
            }
        }

        /// <summary>
        /// Only four spellings are accepted. Any other value prints an error to the console and
        /// leaves both the field and nacten unchanged, so ZpracujRadek then throws "Unrecognized
        /// parameter" for that line.
        /// </summary>
        public static void bReadOrWriteOneParameter(bool InOut, string sname, string svalue, string name, ref bool par)
        {
            if (InOut)
                WriteParam(name, par);
            else if (sname == name)
            {
                if (svalue == "true" || svalue == "True")
                {
                    par = true;
                    nacten = true;
        
                }
                else if (svalue == "false" || svalue == "False")
                {
                    par = false;
                    nacten = true;
                }
                else Console.WriteLine("ERR: Wrong value of boolean parameter: {0}", svalue);
            }
       }

        /// <summary>
        /// The match flag is shared by all helpers; ReadOrWrite clears it at the start of each call
        /// and returns it at the end.
        /// </summary>
        private static bool nacten = false;
        /// <summary>
        /// The empty line is ignored in write mode, because no name is parsed and every helper only
        /// writes.
        /// </summary>
        public static void Write()
        {
            ReadOrWrite(true, "");
        }

        public static void SaveStringToFile(string s, string FileName)
        {
            // An existing file is overwritten.
            StreamWriter f = new StreamWriter(FileName);
            f.Write(s);
            f.Close();
        }

        public static void SaveToFile(string FileName)
        {
            string vse = SaveToString();
            SaveStringToFile(vse, FileName);
        }

        /// <summary>
        /// The buffer is cleared first, so the result holds only this call's parameters.
        /// </summary>
        public static string SaveToString()
        {
            Output.PripravNaZapis();
            Write();
            return Output.outputString;
        }
        /// <summary>
        /// Null, empty and lines without a leading '#' are skipped, so any other text can stand as
        /// a comment. A '#' line whose name matches nothing, or that has no '=' and so yields an
        /// empty name, throws.
        /// </summary>
        public static void ZpracujRadek(string s)
        {
            if (s == null)
                return;
            if (s == "")
                return;
            if (s[0] == '#')
            {
                bool b = ReadOrWrite(false,s.Substring(1));
                if (!b)
                    throw new Exception(String.Format("ERR: Unrecognized parameter: {0}",s));
            }
        }

        /// <summary>
        /// The text is split on '\n' by hand; a preceding '\r' stays in the line, but the Trim in
        /// ReadOrWrite removes it from the value. The first exception ends processing, values set
        /// before it stay in effect, and its message is shown in a message box.
        /// </summary>
        public static void LoadFromString(string vsechny)
        {
            string s = "";
            try
            {
                while (vsechny != "")
                {
                    int p = vsechny.IndexOf("\n");
                    if (p == -1)
                    {
                        s = vsechny;
                        vsechny = "";
                    }
                    else
                    {
                        s = vsechny.Substring(0, p);
                        vsechny = vsechny.Substring(p + 1);
                    }
                    ZpracujRadek(s);
                }
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// A missing file gets Map.SouborNenalezen plus the name; any other error shows its own
        /// message. In both cases lines already read stay applied.
        /// </summary>
        public static void LoadFromFile(string FileName)
        {
            try
            {
                using (StreamReader f = new StreamReader(FileName))
                while (!f.EndOfStream)
                {
                    string s = f.ReadLine();
                    ZpracujRadek(s);
                }
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show(Map.SouborNenalezen + FileName);
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }
        /// <summary>
        /// Every helper is called on every invocation, so one call either writes the whole table in
        /// this order or checks one line against all names. The return value tells whether some
        /// helper matched.
        /// </summary>
        public static bool ReadOrWrite(bool InOut, string s)
        {
            nacten = false;

            // The split is at the first '=', so a value may contain '=' but a name may not; "#
            // MaxStates = 3" after Substring(1) gives sname "MaxStates" and svalue "3".
            int p = s.IndexOf('=');
            string sname = "";
            string svalue = "";
            if (p != -1)
            {
                sname = s.Substring(0, p).Trim();
                svalue = s.Substring(p + 1).Trim();
             }

            sReadOrWriteOneParameter(InOut, sname, svalue, "ExperimentName", ref ExperimentName);
            sReadOrWriteOneParameter(InOut, sname, svalue, "ExperimentDescription", ref ExperimentDescription);
            sReadOrWriteOneParameter(InOut, sname, svalue, "MapFileName", ref MapFileName);
            sReadOrWriteOneParameter(InOut, sname, svalue, "InputPath", ref InputPath);
            sReadOrWriteOneParameter(InOut, sname, svalue, "OutputPath", ref OutputPath);
            iReadOrWriteOneParameter(InOut, sname, svalue, "MaxStates", ref MaxStates);
            iReadOrWriteOneParameter(InOut, sname, svalue, "MutationLevel_Params", ref MutationLevel_Params);
            iReadOrWriteOneParameter(InOut, sname, svalue, "MutationLevel_Algorithm", ref MutationLevel_Algorithm);
            iReadOrWriteOneParameter(InOut, sname, svalue, "MaxRandomGenMationParamsSet", ref MaxRandomGenMationParamsSet);
            iReadOrWriteOneParameter(InOut, sname, svalue, "MaxRandomGenMationParamsDiff", ref MaxRandomGenMationParamsDiff);
            iReadOrWriteOneParameter(InOut, sname, svalue, "EnergyPerStep", ref EnergyPerStep);
            iReadOrWriteOneParameter(InOut, sname, svalue, "EnergyInitialValue", ref EnergyInitialValue);
            iReadOrWriteOneParameter(InOut, sname, svalue, "BeetlesPercent", ref BeetlesPercent);
            iReadOrWriteOneParameter(InOut, sname, svalue, "PregnancyTime", ref PregnancyTime);
            iReadOrWriteOneParameter(InOut, sname, svalue, "EnergyFromFood", ref EnergyFromFood);
            dReadOrWriteOneParameter(InOut, sname, svalue, "FoodGlobalGrow", ref FoodGlobalGrow);
            dReadOrWriteOneParameter(InOut, sname, svalue, "FoodGlobalGrowFinal", ref FoodGlobalGrowFinal);
            dReadOrWriteOneParameter(InOut, sname, svalue, "FoodGlobalGrowStep", ref FoodGlobalGrowStep);
            iReadOrWriteOneParameter(InOut, sname, svalue, "EnergyMaxStore", ref EnergyMaxStore);
            iReadOrWriteOneParameter(InOut, sname, svalue, "MaturityConditionMale", ref MaturityConditionMale);
            iReadOrWriteOneParameter(InOut, sname, svalue, "MaturityConditionFem", ref MaturityConditionFem);

            iReadOrWriteOneParameter(InOut, sname, svalue, "StatisticsBegin", ref StatisticsBegin);
            iReadOrWriteOneParameter(InOut, sname, svalue, "StatisticsNumber", ref StatisticsNumber);
            iReadOrWriteOneParameter(InOut, sname, svalue, "StatisticsStep", ref StatisticsStep);            
            
            iReadOrWriteOneParameter(InOut, sname, svalue, "StatisticsMarkColor1", ref StatisticsMarkColor1);
            iReadOrWriteOneParameter(InOut, sname, svalue, "StatisticsMarkColor2", ref StatisticsMarkColor2);
            sReadOrWriteOneParameter(InOut, sname, svalue, "StatisticsMask", ref StatisticsMask);
            
            iReadOrWriteOneParameter(InOut, sname, svalue, "SurvivedPopulation", ref SurvivedPopulation);
            iReadOrWriteOneParameter(InOut, sname, svalue, "MaxAttempts", ref MaxAttempts);
            bReadOrWriteOneParameter(InOut, sname, svalue, "OutputMotherFatherTable", ref OutputMotherFatherTable);
            bReadOrWriteOneParameter(InOut, sname, svalue, "DistinguishSex", ref DistinguishSex);
            bReadOrWriteOneParameter(InOut, sname, svalue, "IgnoreMatingParams", ref IgnoreMatingParams);

            iReadOrWriteOneParameter(InOut, sname, svalue, "DefaultMatingMinimumEnergy", ref DefaultMatingMinimumEnergy);
            iReadOrWriteOneParameter(InOut, sname, svalue, "DefaultMatingMinimumPartnerEnergy", ref DefaultMatingMinimumPartnerEnergy);
            iReadOrWriteOneParameter(InOut, sname, svalue, "DefaultMatingRequiredPrice", ref DefaultMatingRequiredPrice);
            iReadOrWriteOneParameter(InOut, sname, svalue, "DefaultMatingAcceptablePrice", ref DefaultMatingAcceptablePrice);
            iReadOrWriteOneParameter(InOut, sname, svalue, "DefaultChildrenInvestment", ref DefaultChildrenInvestment);
            iReadOrWriteOneParameter(InOut, sname, svalue, "DefaultRequiredChildrenInvestment", ref DefaultRequiredChildrenInvestment);

            iReadOrWriteOneParameter(InOut, sname, svalue, "RandomSeed", ref RandomSeed);
            bReadOrWriteOneParameter(InOut, sname, svalue, "AllowUndo", ref AllowUndo);
            bReadOrWriteOneParameter(InOut, sname, svalue, "UndoFlowers", ref UndoFlowers);
            bReadOrWriteOneParameter(InOut, sname, svalue, "RecognizePregnancy", ref RecognizePregnancy);
            bReadOrWriteOneParameter(InOut, sname, svalue, "AllowMatingDifferentMarks", ref AllowMatingDifferentMarks);
            return nacten;
        }
        /// <summary>
        /// These defaults stay in force until a loaded line overrides them.
        /// </summary>
        public static string ExperimentName = "Experiment...";
        public static string ExperimentDescription = "...without an special desription";
        /// <summary>
        /// Map reads MapFileName and InputPath when it loads its bitmap, and Map.SaveToFile and
        /// Map.LoadFromFile overwrite both.
        /// </summary>
        public static string MapFileName = "__mapa.bmp";
        public static string InputPath = "";
        /// <summary>
        /// Output.NazevPodleDatumCasPopis puts this directly in front of the file name with no
        /// separator added, so a folder needs its own trailing separator, and an empty value gives
        /// a relative name.
        /// </summary>
        public static string OutputPath = "";

        public static int MaxStates = 1;
        

        public static int MutationLevel_Params = 100;
        public static int MutationLevel_Algorithm = 50;
        public static int MaxRandomGenMationParamsSet = 100;
        public static int MaxRandomGenMationParamsDiff = 20;

        public static int EnergyPerStep = 10;
        public static int EnergyInitialValue = 200;
        /// <summary>
        /// Each non-wall Field constructor compares Model.RndNext(100) with this value to decide
        /// whether to create a beetle.
        /// </summary>
        public static int BeetlesPercent = 50;
        public static int PregnancyTime = 10;
        /// <summary>
        /// Also counted once per food cell without a beetle in Map's TotalEnergy.
        /// </summary>
        public static int EnergyFromFood = 100;

        /// <summary>
        /// Map.StepOfFlowers multiplies each cell's green-channel growth by this value; for example
        /// 0.5 with green 200 gives a threshold of 100 against Model.RndNext(256).
        /// </summary>
        public static double FoodGlobalGrow = 1; // parameter in 0..1 interval multipling real food grow intensity 
        public static double FoodGlobalGrowFinal= 1; // final parameter  FoodGlobalGrow; 
        public static double FoodGlobalGrowStep = -0.02;
        public static int EnergyMaxStore = 500;
        public static int MaturityConditionMale = 0;
        public static int MaturityConditionFem = 0;

        public static int StatisticsBegin = 4000000;
        public static int StatisticsNumber = 100;
        public static int StatisticsStep = 10000;
        public static int StatisticsMarkColor1 = 0;
        public static int StatisticsMarkColor2 = 16777215;
        public static string StatisticsMask = 
            "......|......|......|......|......|......|......|......|......|......|......|......|......|......|......";
        
        public static int SurvivedPopulation = 5;
        public static int MaxAttempts = 10;
        public static bool OutputMotherFatherTable = true;
        public static bool DistinguishSex = false;
        public static bool IgnoreMatingParams = false;

        public static int DefaultMatingMinimumEnergy = 90;
        public static int DefaultMatingMinimumPartnerEnergy = 100;
        public static int DefaultMatingRequiredPrice = 50;  // given to the female
        public static int DefaultMatingAcceptablePrice = 100;
        public static int DefaultChildrenInvestment = 50; // given to the baby beetle
        public static int DefaultRequiredChildrenInvestment = 50; // given to the baby beetle
        public static int RandomSeed = 12345678;
        public static bool AllowUndo = false;
        public static bool UndoFlowers = false;
        public static bool RecognizePregnancy = true;
        public static bool AllowMatingDifferentMarks = true;
    }
}
