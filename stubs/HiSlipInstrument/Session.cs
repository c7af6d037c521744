// Stand-in for a HiSLIP instrument, which is a device: a plain test double that lets the
// library, its tests and the example run without one. It listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace HiSlipInstrument
{
    /// <summary>
    /// One client's session: its two channels, its IEEE 488.2 status and registers, and the
    /// SCPI commands that it runs on the instrument's settings.
    /// </summary>
    internal class Session
    {
        /// <summary>
        /// The error queue grows without limit here, unlike SCPI, where a full queue ends with
        /// -350,"Queue overflow".
        /// </summary>
        private const string NoError = "+0,\"No error\"";
        private const byte OperationComplete = 0x01, ExecutionError = 0x10, CommandError = 0x20;

        private readonly InstrumentServer server;
        private readonly List<byte> input = new List<byte>();
        private readonly Queue<string> errors = new Queue<string>();
        private readonly Dictionary<string, Func<string, string>> commands;
        private readonly Register operation = new Register(), questionable = new Register();
        private ulong clientMaximumMessageSize = ulong.MaxValue;
        private byte esr, ese, sre, lastRequest;

        public Session(InstrumentServer server, ushort id, Socket syncChannel)
        {
            this.server = server;
            Id = id;
            SyncChannel = syncChannel;
            // OPERation bit 5: waiting for a bus trigger
            operation.Condition = () => server.TriggerSource == "BUS" ? 0x20u : 0;
            commands = new Dictionary<string, Func<string, string>>
            {
                ["*IDN?"] = a => "HiSLIP stand-in,HiSlipInstrument,0,1.0",
                ["*RST"] = a => { server.Reset(); return null; },
                ["*CLS"] = a => { esr = 0; errors.Clear(); operation.Event = questionable.Event = 0; return null; },
                ["*OPC"] = a => { esr |= OperationComplete; return null; },
                ["*OPC?"] = a => "1",
                ["*ESE"] = a => { ese = (byte)Number(a, 0, 255); return null; },
                ["*ESE?"] = a => ese.ToString(),
                ["*ESR?"] = a => { var value = esr; esr = 0; return value.ToString(); },
                ["*SRE"] = a => { sre = (byte)Number(a, 0, 255); return null; },
                ["*SRE?"] = a => sre.ToString(),
                ["*STB?"] = a => StatusByte.ToString(),
                ["*TRG"] = a => { server.Trigger(); return null; },
                ["SYSTem:ERRor?"] = a => errors.Count > 0 ? errors.Dequeue() : NoError,
                ["SYSTem:ERRor:ALL?"] = a => { var all = errors.Count > 0 ? string.Join(",", errors) : NoError; errors.Clear(); return all; },
                ["FREQuency"] = a => { server.Frequency = Number(a, 0, 6E9); return null; },
                ["FREQuency?"] = a => server.Frequency.ToString(CultureInfo.InvariantCulture),
                ["TRIGger:SOURce"] = a => { SetTriggerSource(new[] { "IMMediate", "BUS", "EXTernal" }.FirstOrDefault(s => Matches(s, a ?? ""))); return null; },
                ["TRIGger:SOURce?"] = a => server.TriggerSource,
                ["DISPlay:TEXT"] = a => { server.DisplayText = Quoted(a); return null; },
                ["DISPlay:TEXT?"] = a => "\"" + server.DisplayText + "\"",
            };
            foreach (var register in new[] { Tuple.Create("STATus:OPERation:", operation), Tuple.Create("STATus:QUEStionable:", questionable) })
            {
                var r = register.Item2;
                commands[register.Item1 + "EVENt?"] = a => { var value = r.Event; r.Event = 0; return value.ToString(); };
                commands[register.Item1 + "CONDition?"] = a => r.Condition().ToString();
                // Only the ENABle setting is defined, so ENABle? and the transition filters give
                // -113 here, whereas SCPI defines them for these status registers.
                commands[register.Item1 + "ENABle"] = a => { r.Enable = (uint)Number(a, 0, 65535); return null; };
            }
        }

        public ushort Id { get; }

        public Socket SyncChannel { get; }

        public Socket AsyncChannel { get; set; }

        /// <summary>
        /// Bit 2 error queue, bit 3 QUES summary, bit 5 ESR summary, bit 7 OPER summary, and bit 6
        /// when any of them is enabled for a service request.
        /// </summary>
        private byte StatusByte
        {
            get
            {
                // Bit 4 (message available) is never set here, unlike an IEEE 488.2 instrument,
                // which sets it while a reply waits to be read.
                int stb = (errors.Count > 0 ? 0x04 : 0)
                    | ((questionable.Event & questionable.Enable) != 0 ? 0x08 : 0)
                    | ((esr & ese) != 0 ? 0x20 : 0)
                    | ((operation.Event & operation.Enable) != 0 ? 0x80 : 0);
                return (byte)((stb & sre) != 0 ? stb | 0x40 : stb);
            }
        }

        /// <summary>
        /// Runs one message that came on either channel and answers it on the same channel.
        /// </summary>
        public void Handle(Socket channel, Message message)
        {
            // Any other message type is dropped without an answer in this stub, whereas a HiSLIP
            // server answers a type it does not recognize with an Error message.
            switch (message.Type)
            {
                case Message.Data:
                    input.AddRange(message.Payload);
                    break;
                case Message.DataEnd:
                    input.AddRange(message.Payload);
                    string reply = Execute(Encoding.UTF8.GetString(input.ToArray()));
                    input.Clear();
                    if (reply != null)
                    {
                        SendReply(message.Parameter, Encoding.UTF8.GetBytes(reply + "\n"));
                    }
                    CheckServiceRequest();
                    break;
                case Message.Trigger:
                    server.Trigger();
                    break;
                case Message.AsyncMaximumMessageSize:
                    clientMaximumMessageSize = Message.ReadBigEndian(message.Payload, 0, 8);
                    Message.Send(channel, Message.AsyncMaximumMessageSizeResponse, 0, 0, Message.WriteBigEndian(server.MaximumMessageSize, 8));
                    break;
                case Message.AsyncStatusQuery:
                    Message.Send(channel, Message.AsyncStatusResponse, StatusByte, 0, null);
                    break;
                case Message.AsyncDeviceClear:
                    Message.Send(channel, Message.AsyncDeviceClearAcknowledge, 0, 0, null);
                    break;
                case Message.DeviceClearComplete:
                    input.Clear();
                    Message.Send(channel, Message.DeviceClearAcknowledge, 0, 0, null);
                    break;
            }
        }

        public void Triggered()
        {
            operation.Event |= 0x10;
            CheckServiceRequest();
        }

        /// <summary>
        /// Sends a service request when STB and SRE share a bit that they did not share before.
        /// </summary>
        private void CheckServiceRequest()
        {
            byte stb = StatusByte;
            byte request = (byte)(stb & sre & ~0x40);
            if ((request & ~lastRequest) != 0 && AsyncChannel != null)
            {
                try
                {
                    Message.Send(AsyncChannel, Message.AsyncServiceRequest, stb, 0, null);
                }
                catch (Exception)
                {
                    // the session's client is gone
                }
            }
            lastRequest = request;
        }

        private void SendReply(uint messageId, byte[] reply)
        {
            int size = (int)Math.Min(clientMaximumMessageSize, int.MaxValue);
            int offset = 0;
            for (; reply.Length - offset > size; offset += size)
            {
                Message.Send(SyncChannel, Message.Data, 0, messageId, reply.Skip(offset).Take(size).ToArray());
            }
            Message.Send(SyncChannel, Message.DataEnd, 0, messageId, reply.Skip(offset).ToArray());
        }

        /// <summary>
        /// Runs a program message: units separated by ';', replies joined with ';'. A unit with no
        /// leading ':' or '*' takes the path of the header before it.
        /// </summary>
        private string Execute(string program)
        {
            var replies = new List<string>();
            string[] path = new string[0];
            foreach (string unit in SplitUnits(program).Select(u => u.Trim()).Where(u => u.Length > 0))
            {
                int space = unit.IndexOfAny(new[] { ' ', '\t' });
                string header = space < 0 ? unit : unit.Substring(0, space);
                string argument = space < 0 ? null : unit.Substring(space).Trim();
                string[] nodes = new[] { header };
                if (!header.StartsWith("*"))
                {
                    nodes = header.TrimStart(':').Split(':');
                    nodes = header.StartsWith(":") ? nodes : path.Concat(nodes).ToArray();
                    path = nodes.Take(nodes.Length - 1).ToArray();
                }

                var command = commands.FirstOrDefault(c => HeaderMatches(c.Key, nodes));
                if (command.Value == null)
                {
                    errors.Enqueue("-113,\"Undefined header\"");
                    esr |= CommandError;
                    continue;
                }

                try
                {
                    string reply = command.Value(argument);
                    if (reply != null)
                    {
                        replies.Add(reply);
                    }
                }
                catch (ArgumentException)
                {
                    errors.Enqueue("-222,\"Data out of range\"");
                    esr |= ExecutionError;
                }
            }
            return replies.Count > 0 ? string.Join(";", replies) : null;
        }

        private static IEnumerable<string> SplitUnits(string program)
        {
            bool quoted = false;
            int start = 0;
            for (int i = 0; i < program.Length; i++)
            {
                // Only double quotes delimit strings in this stub; IEEE 488.2 also accepts single
                // quotes, so a ';' inside single quotes splits the unit here.
                if (program[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (program[i] == ';' && !quoted)
                {
                    yield return program.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return program.Substring(start);
        }

        private static bool HeaderMatches(string pattern, string[] nodes)
        {
            string[] patternNodes = pattern.Split(':');
            return patternNodes.Length == nodes.Length
                && patternNodes.Zip(nodes, (p, n) => p.EndsWith("?") == n.EndsWith("?") && Matches(p.TrimEnd('?'), n.TrimEnd('?'))).All(m => m);
        }

        /// <summary>
        /// A node matches its short form (the capitals) or its long form, in any case.
        /// </summary>
        private static bool Matches(string pattern, string node)
        {
            return string.Equals(node, ShortForm(pattern), StringComparison.OrdinalIgnoreCase)
                || string.Equals(node, pattern, StringComparison.OrdinalIgnoreCase);
        }

        private static string ShortForm(string pattern)
        {
            return new string(pattern.Where(c => !char.IsLower(c)).ToArray());
        }

        private static double Number(string argument, double minimum, double maximum)
        {
            double value;
            // A missing or non-numeric argument also gives -222 here, where a SCPI instrument
            // reports -109 (missing parameter) or -104 (data type error).
            if (!double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out value) || value < minimum || value > maximum)
            {
                throw new ArgumentException("Data out of range");
            }
            return value;
        }

        private static string Quoted(string argument)
        {
            if (argument == null || argument.Length < 2 || argument[0] != '"' || argument[argument.Length - 1] != '"')
            {
                throw new ArgumentException("Data out of range");
            }
            return argument.Substring(1, argument.Length - 2);
        }

        private void SetTriggerSource(string source)
        {
            server.TriggerSource = ShortForm(source ?? throw new ArgumentException("Data out of range"));
        }

        private class Register
        {
            public uint Event, Enable;
            public Func<uint> Condition = () => 0;
        }
    }
}
