// Stand-in for the application server that KSlPresu reaches over net.tcp. It speaks the .NET
// message framing on a TcpListener (see shared NETTCP.md), reads and writes the messages with the
// binary session encoder of System.ServiceModel.Primitives, and dispatches each request by the
// attributes of the contract IKSlPresuWCF to a KSlPresuService, one per connection (session).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml;
using KSlPresuBD.ServiceReference;

namespace AppServerStandIn
{
    public class AppServer
    {
        static readonly string Ns = typeof(IKSlPresuWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        static readonly Dictionary<string, MethodInfo> Operations = typeof(IKSlPresuWCF).GetMethods()
            .ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);
        const string Soap = "http://www.w3.org/2003/05/soap-envelope";

        readonly TcpListener listener;
        readonly List<TcpClient> connections = new List<TcpClient>();
        readonly Dictionary<string, Provider> providers = new Dictionary<string, Provider>();
        bool stopped;

        public AppServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start()
        {
            listener.Start();
            Task.Run(Accept);
        }

        /// <summary>Closes the listener and every open connection.</summary>
        public void Stop()
        {
            lock (connections)
            {
                stopped = true;
                listener.Stop();
                connections.ForEach(c => c.Close());
            }
        }

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                lock (connections)
                {
                    if (stopped)
                    {
                        client.Close();
                        return;
                    }
                    connections.Add(client);
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            KSlPresuService service = new KSlPresuService(providers);
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            try
            {
                using (client)
                {
                    Stream s = client.GetStream();
                    // Preamble: version, mode, via, encoding, then its end, which is acknowledged.
                    for (int record = s.ReadByte(); record != 0x0C; record = s.ReadByte())
                    {
                        // The values of the via, mode and encoding records are read and dropped,
                        // so any endpoint name or encoding is accepted, and this stub simply
                        // closes on an unknown record; a WCF net.tcp host instead answers a via it
                        // does not serve with a fault record.
                        if (record == 0x00) Read(s, 2);
                        else if (record == 0x01 || record == 0x03) Read(s, 1);
                        else if (record == 0x02 || record == 0x04) Read(s, ReadSize(s));
                        else return;
                    }
                    s.WriteByte(0x0B);
                    // Sized envelopes until the end record, which is answered in kind.
                    while (s.ReadByte() == 0x06)
                    {
                        // Messages of any size are read and written here, whereas a NetTcpBinding
                        // host with default quotas refuses a received message over 65536 bytes.
                        Message request = encoder.ReadMessage(new ArraySegment<byte>(Read(s, ReadSize(s))), buffers, encoder.ContentType);
                        ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(service, request), int.MaxValue, buffers);
                        s.WriteByte(0x06);
                        WriteSize(s, reply.Count);
                        s.Write(reply.Array, reply.Offset, reply.Count);
                    }
                    s.WriteByte(0x07);
                }
            }
            catch (IOException)
            {
                // The client went away, or Stop closed the connection.
            }
            finally
            {
                lock (connections) connections.Remove(client);
            }
        }

        static Message Dispatch(KSlPresuService service, Message request)
        {
            MethodInfo op = Operations[request.Headers.Action];
            ParameterInfo[] ps = op.GetParameters();
            object[] args = new object[ps.Length];
            using (XmlDictionaryReader body = request.GetReaderAtBodyContents())
            {
                body.ReadStartElement(op.Name, Ns);
                for (int i = 0; i < ps.Length; i++)
                {
                    if (!ps[i].IsOut && body.IsStartElement(ps[i].Name, Ns)) args[i] = Serializer(ps[i]).ReadObject(body);
                }
            }
            Message reply;
            try
            {
                service.Enter(op.Name, args);
                object result = op.Invoke(service, args);
                reply = Message.CreateMessage(request.Version, op.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Body(w =>
                {
                    w.WriteStartElement(op.Name + "Response", Ns);
                    if (op.ReturnType != typeof(void)) Serializer(op.ReturnType, op.Name + "Result").WriteObject(w, result);
                    for (int i = 0; i < ps.Length; i++)
                    {
                        if (ps[i].ParameterType.IsByRef) Serializer(ps[i]).WriteObject(w, args[i]);
                    }
                    w.WriteEndElement();
                }));
            }
            catch (Exception e)
            {
                // The exception's own message goes back as the fault reason; a WCF service with
                // default settings sends a generic internal-error reason instead, unless it
                // includes exception details or throws a FaultException.
                string text = (e is TargetInvocationException ? e.InnerException : e).Message;
                reply = Message.CreateMessage(request.Version, "http://www.w3.org/2005/08/addressing/soap/fault", new Body(w =>
                {
                    w.WriteStartElement("s", "Fault", Soap);
                    w.WriteStartElement("Code", Soap);
                    w.WriteElementString("Value", Soap, "s:Receiver");
                    w.WriteEndElement();
                    w.WriteStartElement("Reason", Soap);
                    w.WriteStartElement("Text", Soap);
                    w.WriteAttributeString("xml", "lang", null, "en");
                    w.WriteString(text);
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                }));
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(ParameterInfo p)
        {
            Type type = p.ParameterType;
            return Serializer(type.IsByRef ? type.GetElementType() : type, p.Name);
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type, name, Ns, new[] { typeof(object[]) });
        }

        static byte[] Read(Stream s, int count)
        {
            byte[] bytes = new byte[count];
            s.ReadExactly(bytes);
            return bytes;
        }

        /// <summary>Sizes are 7-bit variable-length integers, low bits first.</summary>
        static int ReadSize(Stream s)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = s.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                size |= (b & 0x7F) << shift;
                if (b < 0x80) return size;
            }
        }

        static void WriteSize(Stream s, int size)
        {
            for (; size >= 0x80; size >>= 7) s.WriteByte((byte)(size | 0x80));
            s.WriteByte((byte)size);
        }

        class Body : BodyWriter
        {
            readonly Action<XmlDictionaryWriter> write;

            public Body(Action<XmlDictionaryWriter> write) : base(true)
            {
                this.write = write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                write(writer);
            }
        }
    }
}
