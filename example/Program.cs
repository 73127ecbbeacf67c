// Plays the COM client's part: creates KNmSalmi as a client would by its ProgId, and calls it.
// Usage: Example.exe HOST:PORT SERVICE USER [PROVIDER]
using System;
using System.Text;
using KNmSalmiBD;

class Program
{
    static void Main(string[] args)
    {
        var salmi = new KNmSalmi();
        salmi.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        int login = salmi.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + login + " " + error);
        Console.WriteLine("Providers:\n" + salmi.AS_GetProviderNames());
        if (args.Length > 3)
        {
            int recsOut;
            object parameters = DBNull.Value, ownerData = null;
            object packet = salmi.AS_GetRecords(args[3], -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine(recsOut + " records of " + args[3] + ":\n" + Encoding.UTF8.GetString((byte[])packet));
        }
        salmi.Dispose();
    }
}
