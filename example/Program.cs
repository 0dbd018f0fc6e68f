// Does what the desktop client does: Example HOST PORT USER PASSWORD
using System;
using KSlPresuBD;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            KSlPresu presu = new KSlPresu();
            // The first two arguments are the host and port of the application server; the user
            // and password follow.
            presu.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int login = presu.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            // A nonzero result means the login was refused, so nothing more is called.
            if (login != 0)
            {
                presu.Dispose();
                return;
            }
            Console.WriteLine("BuscarFechaServidor: " + presu.BuscarFechaServidor());
            int errors, count;
            object owner = null, parameters = DBNull.Value;
            presu.AS_ApplyUpdates("Usuarios", new object[] { args[2], args[0], args[1] }, 0, out errors, ref owner);
            object[] records = (object[])presu.AS_GetRecords("Usuarios", -1, out count, 0, "", ref parameters, ref owner);
            foreach (object[] record in records)
            {
                Console.WriteLine("AS_GetRecords: " + string.Join(" ", record));
            }
            presu.Dispose();
        }
    }
}
