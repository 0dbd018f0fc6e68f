// Stand-in for the application server's operations: one object a session, answering each call of
// IKSlPresuWCF from what the caller sent. Provider data is one store for all sessions of a stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using KSlPresuBD.ServiceReference;

namespace AppServerStandIn
{
    public class Provider
    {
        public List<object> Records = new List<object>();
        public object Params;
    }

    public class KSlPresuService : IKSlPresuWCF
    {
        readonly Dictionary<string, Provider> providers;
        string user, company;

        public KSlPresuService(Dictionary<string, Provider> providers)
        {
            this.providers = providers;
        }

        /// <summary>Prints the call and refuses any operation but ProgramLogin before a login.</summary>
        public void Enter(string operation, object[] args)
        {
            Console.WriteLine(operation + " user=" + user + (company == null ? "" : " company=" + company) + " arg=" + Show(args.FirstOrDefault()));
            if (user == null && operation != nameof(ProgramLogin)) throw new InvalidOperationException("The session has not logged in");
        }

        static string Show(object value)
        {
            return value is object[] a ? "{" + string.Join(", ", a.Select(Show)) + "}" : Convert.ToString(value);
        }

        Provider Find(string name, bool create)
        {
            if (!providers.TryGetValue(name, out Provider p))
            {
                if (!create) throw new ArgumentException("Unknown provider " + name);
                providers[name] = p = new Provider();
            }
            return p;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // The delta is kept as one more record and no error is ever counted; a Midas provider
            // applies the delta to its data and returns the records that fail.
            lock (providers) Find(ProviderName, true).Records.Add(Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (providers)
            {
                Provider p = Find(ProviderName, false);
                p.Params = Params;
                object[] records = p.Records.Take(Count == -1 ? p.Records.Count : Count).ToArray();
                RecsOut = records.Length;
                return records;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        /// <summary>
        /// The names, separated by commas: the contract names no known type for this operation, so
        /// its result can only be a primitive value.
        /// </summary>
        public object AS_GetProviderNames()
        {
            lock (providers) return string.Join(",", providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (providers) return providers.TryGetValue(ProviderName, out Provider p) && p.Params != null ? p.Params : new object[0];
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (providers) Find(ProviderName, true).Params = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string missing = Missing(pDataIN, 0) ? "user" : Missing(pDataIN, 1) ? "password" : null;
            pDataOUT = null;
            pStError = missing == null ? "" : "The " + missing + " is missing";
            if (missing != null) return 1;
            user = pDataIN[0].ToString();
            pDataOUT = new object[] { user };
            return 0;
        }

        static bool Missing(object[] data, int index)
        {
            return data == null || data.Length <= index || string.IsNullOrEmpty(Convert.ToString(data[index]));
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            bool missing = Missing(pDataIN, 0);
            pDataOUT = missing ? null : pDataIN;
            pStError = missing ? "The SQL text is missing" : "";
            return missing ? 1 : 0;
        }
    }
}
