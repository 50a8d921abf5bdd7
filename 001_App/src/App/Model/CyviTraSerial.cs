/*
 * Keeps a set of UDP sockets for OSC in step with the configured input and output port lists, and
 * relays messages between them. Start reconciles outputs and then inputs against the settings,
 * hooks shutdown so every port is closed, and starts a 30-minute timer that closes output ports
 * whose idle expiry has passed. Each input port runs its own receive loop. That loop turns OSC
 * booleans into bool, applies a one-second rate limit shared by all inputs, raises the five
 * MessageReceived handlers and passes the message to SendMessage. SendMessage reuses open output
 * ports and opens missing ones on demand with an idle expiry, while ports opened by reconciliation
 * carry no expiry.
 */
using App.Views;
using CyviTra;
using System.Diagnostics.CodeAnalysis;

namespace App.Model
{
    public static class OscBridge
    {
        /// <summary>
        /// Handlers A to E are raised in that order, synchronously on the receiving port's loop
        /// thread, with a null sender. A handler that throws stops the later handlers and the
        /// forwarding for that message.
        /// </summary>
        public static EventHandler<OscEventArgs>? MessageReceivedA;

        public static EventHandler<OscEventArgs>? MessageReceivedB;

        public static EventHandler<OscEventArgs>? MessageReceivedC;

        public static EventHandler<OscEventArgs>? MessageReceivedD;

        public static EventHandler<OscEventArgs>? MessageReceivedE;

        public static void Start()
        {
            ReconcileOutputPorts();
            ReconcileInputPorts();
            // Copies are iterated because CloseInputPort and CloseOutputPort remove entries from
            // the live lists.
            MainWindow.ShuttingDown += delegate (object? s, EventArgs d)
            {
                foreach (OscBridge.InputPort inputPort in new List<OscBridge.InputPort>(OscBridge.InputPorts))
                {
                    OscBridge.CloseInputPort(inputPort.Port());
                }
                foreach (OscBridge.OutputPort outputPort in new List<OscBridge.OutputPort>(OscBridge.OutputPorts))
                {
                    OscBridge.CloseOutputPort(outputPort.Port);
                }
            };
            // The interval equals OutputIdleTimeout, so a port can outlive its expiry by up to one
            // interval. For example, a port that expires 1 minute after a tick is only closed at
            // the next tick, 29 minutes late.
            System.Timers.Timer timer = new System.Timers.Timer(TimeSpan.FromMinutes(30.0).TotalMilliseconds);
            timer.Elapsed += delegate (object? d, System.Timers.ElapsedEventArgs e)
            {
                try
                {
                    lock (OscBridge.outputLock)
                    {
                        foreach (OscBridge.OutputPort outputPort in new List<OscBridge.OutputPort>(OscBridge.OutputPorts))
                        {
                            System.DateTime? expiry = outputPort.ExpiresAt;
                            System.DateTime now = DateTime.Now;
                            // Ports with no ExpiresAt, which are the ones opened by
                            // ReconcileOutputPorts, are never closed here.
                            if (expiry.HasValue ? expiry.GetValueOrDefault() < now : false)
                            {
                                OscBridge.CloseOutputPort(outputPort.Port);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A failure ends the sweep for this tick only. It is logged, and the next tick
                    // scans again.
                    ErrorReporter.Log(exception, false);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Sends one message to each target port. The targets are the message's Indices when set,
        /// otherwise a copy of the configured output ports. A null message is logged and ignored.
        /// </summary>
        public static void SendMessage(LabeledList message)
        {
            OscBridge.OutputPortFilter filter = new OscBridge.OutputPortFilter();
            if (message == null)
            {
                global::A.Logger.A(CyviTra.DebugCategory.CMS, wa.ResourceKeys.rv());
                return;
            }
            // Booleans become CoreOSC's true and false values, every other argument passes through
            // unchanged, and Prefix becomes the OSC address.
            CoreOSC.OscMessage oscMessage = new CoreOSC.OscMessage(new CoreOSC.Address(message.Prefix), (from o in message.Items
                                                                                                         select (o is bool b && b) ? CoreOSC.OscTrue.True : ((o is bool b2 && !b2) ? CoreOSC.OscFalse.False : o)).ToList<object>());
            filter.TargetPorts = new System.Collections.Generic.List<int>((message.Indices ?? SettingsManager.CurrentSettings.OutputOscPorts).Distinct());
            lock (OscBridge.outputLock)
            {
                foreach (OscBridge.OutputPort outputPort in OscBridge.OutputPorts.Where<OscBridge.OutputPort>(new Func<OscBridge.OutputPort, bool>(filter.IsTargetPort)).ToList<OscBridge.OutputPort>())
                {
                    // Ports that are already open get the message and are struck from the target list,
                    // so the next loop only sees ports that still need opening.
                    filter.TargetPorts.Remove(outputPort.Port);
                    outputPort.Send(oscMessage);
                }
                foreach (int port in filter.TargetPorts)
                {
                    // A port that fails to open gives null and is skipped. A port opened here gets an
                    // idle expiry, which each later Send pushes forward.
                    OscBridge.OutputPort? openedPort = OscBridge.OpenOutputPort(port);
                    if (openedPort != null)
                    {
                        openedPort.ExpiresAt = new DateTime?(DateTime.Now.Add(OscBridge.OutputIdleTimeout));
                        openedPort.Send(oscMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Makes the open output ports match the configured list. ExcludedPorts holds the
        /// configured ports, so open ports outside it are closed and configured ports not yet open
        /// are opened. Example: configured [9000, 9001] with [9001, 9002] open closes 9002 and
        /// opens 9000.
        /// </summary>
        public static void ReconcileOutputPorts()
        {
            OscBridge.ExcludedOutputFilter filter = new OscBridge.ExcludedOutputFilter();
            filter.ExcludedPorts = SettingsManager.CurrentSettings.OutputOscPorts;
            lock (OscBridge.outputLock)
            {
                List<OscBridge.OutputPort> list = OscBridge.OutputPorts.Where<OscBridge.OutputPort>(new Func<OscBridge.OutputPort, bool>(filter.IsNotExcludedOutput)).ToList<OscBridge.OutputPort>();
                List<int> list2 = filter.ExcludedPorts.Where<int>((int port) => !OscBridge.OutputPorts.Select((OscBridge.OutputPort c) => c.Port).Contains(port)).ToList<int>();
                foreach (OscBridge.OutputPort outputPort in list)
                {
                    OscBridge.CloseOutputPort(outputPort.Port);
                }
                foreach (int port2 in list2)
                {
                    // A port whose socket fails is logged by OpenOutputPort and stays closed until
                    // the next reconcile. Ports opened here have no ExpiresAt.
                    OscBridge.OpenOutputPort(port2);
                }
            }
        }

        /// <summary>
        /// Closes every output, including those opened on demand, then reopens only the configured
        /// ones.
        /// </summary>
        public static void CloseAllOutputs()
        {
            lock (OscBridge.outputLock)
            {
                foreach (OscBridge.OutputPort outputPort in new List<OscBridge.OutputPort>(OscBridge.OutputPorts))
                {
                    OscBridge.CloseOutputPort(outputPort.Port);
                }
                OscBridge.ReconcileOutputPorts();
            }
        }

        /// <summary>
        /// Throws ArgumentException if the port is already in OutputPorts, and this throw is not
        /// caught here. Socket creation failures are logged and return null.
        /// </summary>
        public static OscBridge.OutputPort? OpenOutputPort(int port)
        {
            if (OscBridge.OutputPorts.Select((OscBridge.OutputPort c) => c.Port).Contains(port))
            {
                throw new ArgumentException(wa.ResourceKeys.rW());
            }
            try
            {
                OscBridge.OutputPort outputPort = new OscBridge.OutputPort(port);
                OscBridge.OutputPorts.Add(outputPort);
                global::A.Logger.A(DebugCategory.CMS, wa.ResourceKeys.rw(), new ValueTuple<string, object>(wa.ResourceKeys.cM(), port));
                return outputPort;
            }
            catch (Exception ex)
            {
                global::A.Logger.A(DebugCategory.CMS, wa.ResourceKeys.rX(), ex);
            }
            return null;
        }

        /// <summary>
        /// Disposes and removes every entry for the port. A port that is not open is a no-op. A
        /// copy is iterated because the list changes inside the loop.
        /// </summary>
        public static void CloseOutputPort(int port)
        {
            foreach (OscBridge.OutputPort outputPort in new List<OscBridge.OutputPort>(OscBridge.OutputPorts))
            {
                if (outputPort.Port == port)
                {
                    outputPort.Dispose();
                    OscBridge.OutputPorts.Remove(outputPort);
                    global::A.Logger.A(DebugCategory.CMS, wa.ResourceKeys.rx(), new ValueTuple<string, object>(wa.ResourceKeys.cM(), port));
                }
            }
        }

        /// <summary>
        /// Uses the same matching as ReconcileOutputPorts, applied to input ports against
        /// InputOscPorts.
        /// </summary>
        public static void ReconcileInputPorts()
        {
            OscBridge.ExcludedInputFilter filter = new OscBridge.ExcludedInputFilter();
            filter.ExcludedPorts = SettingsManager.CurrentSettings.InputOscPorts;
            List<OscBridge.InputPort> list = OscBridge.InputPorts.Where<OscBridge.InputPort>(new Func<OscBridge.InputPort, bool>(filter.IsNotExcludedInput)).ToList<OscBridge.InputPort>();
            List<int> list2 = filter.ExcludedPorts.Where<int>((int port) => !OscBridge.InputPorts.Select((OscBridge.InputPort c) => c.Port()).Contains(port)).ToList<int>();
            foreach (OscBridge.InputPort inputPort in list)
            {
                OscBridge.CloseInputPort(inputPort.Port());
            }
            foreach (int num in list2)
            {
                OscBridge.OpenInputPort(num);
            }
        }

        /// <summary>
        /// Closes every input and then reopens the configured ones, which rebinds their sockets.
        /// </summary>
        public static void CloseAllInputs()
        {
            foreach (OscBridge.InputPort inputPort in new List<OscBridge.InputPort>(OscBridge.InputPorts))
            {
                OscBridge.CloseInputPort(inputPort.Port());
            }
            OscBridge.ReconcileInputPorts();
        }

        /// <summary>
        /// A port already in InputPorts throws ArgumentException. A bind failure, for example when
        /// the port is already in use, is logged and returns null.
        /// </summary>
        public static OscBridge.InputPort? OpenInputPort(int port)
        {
            if (OscBridge.InputPorts.Select((OscBridge.InputPort c) => c.Port()).Contains(port))
            {
                throw new ArgumentException(wa.ResourceKeys.rW());
            }
            try
            {
                OscBridge.InputPort inputPort = new OscBridge.InputPort(port);
                OscBridge.InputPorts.Add(inputPort);
                global::A.Logger.A(DebugCategory.CMSIn, wa.ResourceKeys.rY(), new ValueTuple<string, object>(wa.ResourceKeys.cM(), port));
                return inputPort;
            }
            catch (Exception ex)
            {
                global::A.Logger.A(DebugCategory.CMSIn, wa.ResourceKeys.ry(), ex);
            }
            return null;
        }

        /// <summary>
        /// Disposing makes the port's pending receive fail, which ends its receive loop.
        /// </summary>
        public static void CloseInputPort(int port)
        {
            foreach (OscBridge.InputPort inputPort in new List<OscBridge.InputPort>(OscBridge.InputPorts))
            {
                if (inputPort.Port() == port)
                {
                    inputPort.Dispose();
                    OscBridge.InputPorts.Remove(inputPort);
                    global::A.Logger.A(DebugCategory.CMSIn, wa.ResourceKeys.rZ(), new ValueTuple<string, object>(wa.ResourceKeys.cM(), port));
                }
            }
        }

        /// <summary>
        /// Open input ports, at most one per port number, as OpenInputPort enforces.
        /// </summary>
        public static List<OscBridge.InputPort> InputPorts = new List<OscBridge.InputPort>();

        /// <summary>
        /// Counts the messages accepted in the current one-second window. It is shared by all input
        /// ports, so the limit caps their combined rate.
        /// </summary>
        private static volatile int eventsInWindow = 0;

        private static DateTime windowStart = DateTime.Now;

        private static readonly object rateLock = new object();

        private static readonly object outputLock = new object();

        public static List<OscBridge.OutputPort> OutputPorts = new List<OscBridge.OutputPort>();

        /// <summary>
        /// Idle lifetime for output ports opened on demand. Each Send refreshes it.
        /// </summary>
        public static readonly TimeSpan OutputIdleTimeout = TimeSpan.FromMinutes(30.0);

        /// <summary>
        /// Binds a UDP socket to the port on all local addresses and starts the receive loop on the
        /// thread pool. A bind failure throws from the constructor.
        /// </summary>
        public class InputPort : IDisposable
        {
            public InputPort(int port)
            {
                this.port = port;
                this.client = new System.Net.Sockets.UdpClient(port);
                Task.Run(() => this.ReceiveLoop());
            }

            public int Port()
            {
                return this.port;
            }

            private async Task ReceiveLoop()
            {
                do
                {
                    try
                    {
                        CoreOSC.OscMessage msg = await CoreOSC.IO.SocketsExtensions.ReceiveMessageAsync(this.client);
                        string address = msg.Address.Value;
                        // OSC true and false arguments become bool, which reverses the mapping
                        // SendMessage applies.
                        List<object> data = msg.Arguments.Select((object o) => (o is CoreOSC.OscTrue) ? true : ((o is CoreOSC.OscFalse) ? false : o)).ToList<object>();
                        LabeledList received = new LabeledList(address, data)
                        {
                            Index = new int?(this.Port())
                        };
                        // Fixed-window limiter. Within one second of windowStart, messages beyond
                        // MaxOscEventsPerSecond are logged and dropped, and the first message
                        // after the window restarts it with a count of 1. Example with a limit of
                        // 3: messages 1 to 3 pass, and the 4th and later are dropped until the
                        // second is over.
                        lock (OscBridge.rateLock)
                        {
                            if (DateTime.Now - OscBridge.windowStart < TimeSpan.FromSeconds(1.0))
                            {
                                if (OscBridge.eventsInWindow >= SettingsManager.CurrentSettings.MaxOscEventsPerSecond)
                                {
                                    global::A.Logger.A(DebugCategory.CMSIn, wa.ResourceKeys.Uw(), new ValueTuple<string, object>(wa.ResourceKeys.TZ(), received), new ValueTuple<string, object>(wa.ResourceKeys.cM(), this.Port()));
                                    // In a do-while loop, continue jumps to the loop condition, so the
                                    // loop keeps running after a drop.
                                    continue;
                                }
                                OscBridge.eventsInWindow++;
                            }
                            else
                            {
                                OscBridge.windowStart = DateTime.Now;
                                OscBridge.eventsInWindow = 1;
                            }
                        }
                        global::A.Logger.A(DebugCategory.CMSIn, wa.ResourceKeys.UX(), new ValueTuple<string, object>(wa.ResourceKeys.FC(), address), new ValueTuple<string, object>(wa.ResourceKeys.tC(), string.Join(wa.ResourceKeys.BH(), data)), new ValueTuple<string, object>(wa.ResourceKeys.cM(), this.Port()));
                        OscEventArgs parsedEv = new OscEventArgs
                        {
                            SourcePort = this.Port(),
                            Message = received
                        };
                        EventHandler<OscEventArgs>? eventHandler = OscBridge.MessageReceivedA;
                        if (eventHandler != null)
                        {
                            eventHandler(null, parsedEv);
                        }
                        EventHandler<OscEventArgs>? eventHandler2 = OscBridge.MessageReceivedB;
                        if (eventHandler2 != null)
                        {
                            eventHandler2(null, parsedEv);
                        }
                        EventHandler<OscEventArgs>? eventHandler3 = OscBridge.MessageReceivedC;
                        if (eventHandler3 != null)
                        {
                            eventHandler3(null, parsedEv);
                        }
                        EventHandler<OscEventArgs>? eventHandler4 = OscBridge.MessageReceivedD;
                        if (eventHandler4 != null)
                        {
                            eventHandler4(null, parsedEv);
                        }
                        EventHandler<OscEventArgs>? eventHandler5 = OscBridge.MessageReceivedE;
                        if (eventHandler5 != null)
                        {
                            eventHandler5(null, parsedEv);
                        }
                        // Every accepted input message is forwarded. SendMessage picks the targets
                        // from its Indices or from the configured outputs.
                        OscBridge.SendMessage(received);
                    }
                    catch (ObjectDisposedException)
                    {
                        // Disposing the client ends the pending receive with this exception, which
                        // ends the loop.
                        break;
                    }
                    catch (System.Net.Sockets.SocketException) when (this.disposed)
                    {
                        // Socket errors end the loop only after Dispose has set disposed. Earlier
                        // socket errors fall to the logging catch below, and the loop continues.
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, including one thrown by a MessageReceived handler, is
                        // logged. The rest of that message's handling is skipped, and the loop
                        // waits for the next message.
                        global::A.Logger.A(DebugCategory.CMSIn, wa.ResourceKeys.Ux() + this.Port() + wa.ResourceKeys.UY(), ex);
                    }
                }
                while (!this.cancellation.Token.IsCancellationRequested && !MainWindow.IsShuttingDown);
            }

            /// <summary>
            /// disposed is set before the client is disposed so that the SocketException filter
            /// already sees it. Cancelling the token alone cannot end a receive that is waiting on
            /// the socket.
            /// </summary>
            public void Dispose()
            {
                this.disposed = true;
                this.cancellation.Cancel();
                this.client.Dispose();
            }

            private readonly System.Net.Sockets.UdpClient client;

            private readonly int port;

            private bool disposed = false;

            private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        }

        /// <summary>
        /// Wraps a UDP client connected to Host and Port. The Host field initialiser runs before
        /// the constructor body, so the client uses its value, and changing Host later does not
        /// redirect an open client.
        /// </summary>
        public class OutputPort : IDisposable
        {
            public OutputPort(int port)
            {
                this.Port = port;
                this.client = new System.Net.Sockets.UdpClient(this.Host, port);
            }

            /// <summary>
            /// Starts the send without awaiting it. A failure shows up only as the continuation's
            /// log entry, after this method has already returned and logged the message.
            /// </summary>
            public void Send(CoreOSC.OscMessage message)
            {
                CoreOSC.IO.SocketsExtensions.SendMessageAsync(this.client, message).ContinueWith(delegate (Task t)
                {
                    if (t.IsFaulted)
                    {
                        global::A.Logger.A(DebugCategory.CMS, wa.ResourceKeys.Uy(), t.Exception);
                    }
                });
                // Only on-demand ports carry an expiry, and each send moves it to now plus
                // OutputIdleTimeout. For example, a send 20 minutes after opening moves the expiry
                // from minute 30 to minute 50.
                if (this.ExpiresAt != null)
                {
                    this.ExpiresAt = new DateTime?(DateTime.Now.Add(OscBridge.OutputIdleTimeout));
                }
                global::A.Logger.A(DebugCategory.CMS, wa.ResourceKeys.Uf(), new ValueTuple<string, object>(wa.ResourceKeys.FC(), message.Address.Value), new ValueTuple<string, object>(wa.ResourceKeys.tC(), string.Join(wa.ResourceKeys.BH(), from o in message.Arguments
                                                                                                                                                                                                                       select (o is CoreOSC.OscTrue) ? true : ((o is CoreOSC.OscFalse) ? false : o))), new ValueTuple<string, object>(wa.ResourceKeys.cM(), this.Port));
            }

            /// <summary>
            /// Disposing leaves the port in OutputPorts. CloseOutputPort does both disposal and
            /// removal.
            /// </summary>
            public void Dispose()
            {
                this.client.Dispose();
            }

            public int Port;

            private readonly System.Net.Sockets.UdpClient client;

            public DateTime? ExpiresAt = null;

            public string Host = wa.ResourceKeys.UF();
        }

        /// <summary>
        /// Holds a target list for a Where predicate. TargetPorts must be set before IsTargetPort
        /// runs.
        /// </summary>
        private sealed class OutputPortFilter
        {
            public OutputPortFilter()
            {
            }

            internal bool IsTargetPort(OscBridge.OutputPort port)
            {
                return this.TargetPorts.Contains(port.Port);
            }

            public List<int> TargetPorts;
        }

        /// <summary>
        /// IsNotExcludedOutput is true for ports not in ExcludedPorts. ReconcileOutputPorts fills
        /// ExcludedPorts with the configured ports, so this selects the ports to close.
        /// </summary>
        private sealed class ExcludedOutputFilter
        {
            public ExcludedOutputFilter()
            {
            }

            internal bool IsNotExcludedOutput(OscBridge.OutputPort port)
            {
                return !this.ExcludedPorts.Contains(port.Port);
            }

            public List<int> ExcludedPorts;
        }

        /// <summary>
        /// Input-port counterpart of ExcludedOutputFilter, matching on Port().
        /// </summary>
        private sealed class ExcludedInputFilter
        {
            public ExcludedInputFilter()
            {
            }

            internal bool IsNotExcludedInput(OscBridge.InputPort port)
            {
                return !this.ExcludedPorts.Contains(port.Port());
            }

            public List<int> ExcludedPorts;
        }
    }
    /// <summary>
    /// Payload for the MessageReceived handlers. SourcePort is the receiving input port, which is
    /// also stored in Message.Index.
    /// </summary>
    public class OscEventArgs
    {
        public int SourcePort;

        public LabeledList? Message;
    }
}
