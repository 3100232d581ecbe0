// Stand-in for the application server behind IKNmAsfheWCF, which can't be had here: it keeps the
// logged-in user and the assigned company per session and computes every answer from what it is
// sent. No database stands behind it, so it runs no SQL.
// Start: mono AppServer.exe PORT [PROVIDER ...]
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using KNmAsfheBD.ServiceReference;

namespace AppServer
{
    // Mono sends a FaultException's own message only when exception details are included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmAsfheWCF : IKNmAsfheWCF
    {
        public static string[] Providers;
        private string usuario;
        private object empresa;

        private void ValidaSesion()
        {
            if (usuario == null)
                throw new FaultException("No ha ingresado: llame primero ProgramLogin");
        }

        private void ValidaProveedor(string ProviderName)
        {
            ValidaSesion();
            if (Array.IndexOf(Providers, ProviderName) < 0)
                throw new FaultException("Proveedor desconocido: " + ProviderName);
        }

        private static object[] Une(object[] inicio, object[] resto)
        {
            List<object> lista = new List<object>(inicio);
            if (resto != null)
                lista.AddRange(resto);
            return lista.ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidaProveedor(ProviderName);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidaProveedor(ProviderName);
            RecsOut = Params == null ? 0 : Params.Length;
            return Une(new object[] { ProviderName, CommandText }, Params);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidaProveedor(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            ValidaSesion();
            return string.Join(",", Providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidaProveedor(ProviderName);
            return new object[] { ProviderName };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidaProveedor(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidaProveedor(ProviderName);
            if (string.IsNullOrEmpty(CommandText))
                throw new FaultException("El comando está vacío");
            Console.WriteLine("AS_Execute " + usuario + " " + ProviderName + " " + CommandText);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidaSesion();
            pDataOUT = Une(new object[] { usuario, empresa }, pDataIN);
            return pDataIN == null ? 0 : pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidaSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidaSesion();
            Console.WriteLine("ActualizarSalidas " + usuario + " " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidaSesion();
            pDataOUT = new object[pArrPrograma == null ? 0 : pArrPrograma.Length];
            for (int i = 0; i < pDataOUT.Length; i++)
                pDataOUT[i] = pArrPrograma[i] + " " + pStParams + " " + pStTipUsua + " " + pStCodUsua;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidaSesion();
            return pDataIN == null ? 0 : pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidaSesion();
            empresa = pDataIN == null || pDataIN.Length == 0 ? null : pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidaSesion();
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "La sentencia SQL está vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }

    /// <summary>
    /// Mono drops the operations' ServiceKnownType(object[]) for synchronous operations; this
    /// serializer behavior adds it back.
    /// </summary>
    class ConArreglos : DataContractSerializerOperationBehavior
    {
        public ConArreglos(OperationDescription operation) : base(operation) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            List<Type> tipos = new List<Type>(knownTypes);
            tipos.Add(typeof(object[]));
            return base.CreateSerializer(type, name, ns, tipos);
        }
    }

    /// <summary>
    /// Mono's fault replies carry no RelatesTo header, without which the client never matches
    /// them to their request; this inspector sets it from the request's MessageId.
    /// </summary>
    class ConRelatesTo : IEndpointBehavior, IDispatchMessageInspector
    {
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return request.Headers.MessageId;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply != null && reply.Headers.RelatesTo == null)
                reply.Headers.RelatesTo = (UniqueId)correlationState;
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }

    class Program
    {
        static void Main(string[] args)
        {
            KNmAsfheWCF.Providers = new string[args.Length - 1];
            Array.Copy(args, 1, KNmAsfheWCF.Providers, 0, KNmAsfheWCF.Providers.Length);

            ServiceHost host = new ServiceHost(typeof(KNmAsfheWCF));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmAsfheWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + args[0] + "/KNmAsfheWCF");
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ConArreglos(operation));
            }
            endpoint.Behaviors.Add(new ConRelatesTo());
            host.Open();
            Console.WriteLine("Escuchando en " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
