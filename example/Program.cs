// Does the desktop client's part: Example HOST PORT USER ROW... signs in, stores the rows with one
// provider, reads them back and prints them with the server's date.
using System;
using System.Linq;
using KNmPrgcoBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmPrgco client = new KNmPrgco();
            client.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            if (client.ProgramLogin(new object[] { args[2] }, out dataOut, out error) == 1)
            {
                Console.WriteLine(error);
                return;
            }

            int count;
            object parameters = DBNull.Value;
            object ownerData = null;
            client.AS_ApplyUpdates("Empleados", args.Skip(3).ToArray<object>(), 0, out count, ref ownerData);
            object[] rows = (object[])client.AS_GetRecords("Empleados", -1, out count, 0, "", ref parameters, ref ownerData);
            Console.WriteLine(count + " registros: " + string.Join(", ", rows));
            Console.WriteLine("Fecha del servidor: " + client.BuscarFechaServidor());
            client.Dispose();
        }
    }
}
