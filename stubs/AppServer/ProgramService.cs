// Stand-in for the application server's service: each session signs in, picks a company and
// calls the data providers, whose records are kept in memory while the server runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPrgcoBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ProgramService : IProgramService
    {
        private static readonly Dictionary<string, List<object>> records = new Dictionary<string, List<object>>();
        private static int logins;

        private string user;
        private object company;
        private string exitProgram;

        /// <summary>How many sign-ins the server has accepted since it started.</summary>
        public static int Logins
        {
            get { return logins; }
        }

        private static object[] Records(string ProviderName)
        {
            lock (records)
            {
                List<object> rows;
                if (!records.TryGetValue(ProviderName, out rows) || rows.Count == 0)
                {
                    throw new FaultException("El proveedor " + ProviderName + " no tiene registros");
                }
                return rows.ToArray();
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (records)
            {
                if (!records.ContainsKey(ProviderName))
                {
                    records[ProviderName] = new List<object>();
                }
                records[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] rows = Records(ProviderName);
            if (Count >= 0)
            {
                rows = rows.Take(Count).ToArray();
            }
            RecsOut = rows.Length;
            OwnerData = Params;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return new object[] { Records(ProviderName).Length }.Concat(Data).ToArray();
        }

        public object AS_GetProviderNames()
        {
            lock (records)
            {
                return string.Join(",", records.Where(p => p.Value.Count > 0).Select(p => p.Key));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return new object[] { ProviderName, Records(ProviderName).Length };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Records(ProviderName).Where(r => ((object[])Row).Contains(r)).ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            OwnerData = CommandText + " " + ProviderName + ": " + Records(ProviderName).Length;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Usuario no informado";
                return 1;
            }
            user = (string)pDataIN[0];
            Interlocked.Increment(ref logins);
            pDataOUT = new object[] { user };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN.Concat(new object[] { user, company, exitProgram }).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            exitProgram = pStCodProg;
            Console.WriteLine(user + " salió del programa " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => company + "/" + p + ".exe " + pStParams + " " + pStTipUsua + pStCodUsua).ToArray<object>();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0], user, company };
            return 0;
        }
    }
}
