// Stand-in for the application server, which can't be had here. It hosts the library's own contract,
// keeps one instance per session, has no database and no provider logic: every operation answers from
// what it received, and prints one line a call.
namespace AppServer
{
    using System;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using KFdSoproBD.ServiceReference;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKFdSoproWCF
    {
        string usuario;
        string empresa;

        public static ServiceHost Iniciar(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IKFdSoproWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + puerto + "/" + typeof(IKFdSoproWCF).Name);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Iniciar(int.Parse(args[0]));
            Console.WriteLine("Servidor de aplicaciones (stand-in) en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Texto legible de un valor: null, "cadena", {a,b} para arreglos.</summary>
        public static string Texto(object valor)
        {
            if (valor == null)
                return "null";
            if (valor is string)
                return "\"" + valor + "\"";
            if (valor is object[])
                return "{" + string.Join(",", ((object[])valor).Select(Texto)) + "}";
            return valor.ToString();
        }

        void Registrar(string operacion, params object[] datos)
        {
            Console.WriteLine("[" + usuario + "/" + empresa + "] " + operacion + "(" + string.Join(", ", datos.Select(Texto)) + ")");
        }

        void Sesion(string operacion, params object[] datos)
        {
            Registrar(operacion, datos);
            if (usuario == null)
                throw new FaultException("Sesion sin login: ejecute ProgramLogin antes de " + operacion);
        }

        void Proveedor(string operacion, string ProviderName, params object[] datos)
        {
            Sesion(operacion, new object[] { ProviderName }.Concat(datos).ToArray());
            if (string.IsNullOrEmpty(ProviderName))
                throw new FaultException("Falta el nombre del proveedor en " + operacion);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Proveedor("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = MaxErrors;
            OwnerData = ProviderName + ":" + OwnerData;
            return Delta;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Proveedor("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Count;
            OwnerData = ProviderName + ":" + OwnerData;
            return Texto(new object[] { CommandText, Params });
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Proveedor("AS_DataRequest", ProviderName, new object[] { Data });
            return Texto(Data);
        }

        public object AS_GetProviderNames()
        {
            Sesion("AS_GetProviderNames");
            return usuario;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Proveedor("AS_GetParams", ProviderName, OwnerData);
            OwnerData = ProviderName + ":" + OwnerData;
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Proveedor("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            OwnerData = ProviderName + ":" + OwnerData;
            return Texto(new object[] { Row, RequestType });
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Proveedor("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Params = Texto(new object[] { CommandText, Params });
            OwnerData = ProviderName + ":" + OwnerData;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", new object[] { pDataIN });
            pDataOUT = pDataIN;
            string usuarioIN = pDataIN == null || pDataIN.Length == 0 ? null : Convert.ToString(pDataIN[0]);
            if (string.IsNullOrEmpty(usuarioIN))
            {
                pStError = "Login rechazado: falta el usuario";
                return 1;
            }
            usuario = usuarioIN;
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion("Generic", new object[] { pDataIN });
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion("GenerarRMT", new object[] { pDataIN });
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion("AsignaEmpresa", new object[] { pDataIN });
            empresa = Texto(pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion("EjecutarSQL", new object[] { pDataIN });
            return SinBaseDeDatos(pDataIN, out pDataOUT, out pStError);
        }

        public int Localiza(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Sesion("Localiza", new object[] { pDataIn });
            return SinBaseDeDatos(pDataIn, out pDataOut, out pStError);
        }

        /// <summary>No hay base de datos: devuelve la entrada, su largo y un texto que lo dice.</summary>
        static int SinBaseDeDatos(object[] entrada, out object[] salida, out string error)
        {
            salida = entrada;
            error = "Sin base de datos; recibido " + Texto(entrada);
            return entrada.Length;
        }
    }
}
