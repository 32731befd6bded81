// The card's end of the bridges to embedded cards, played by the start from card.Example.xml (the
// bridge stand-in carries bytes between the two ends and answers nothing by itself).
//
// For each <Card bridge="name"> the script answers the shell commands that the host sends on the
// channel hostShell-control ("open <command>\n"): a <Command text="..." status="n">output</Command>
// answers the commands that begin with its text (the longest such text wins) with the name of a pipe
// channel, on which the card writes the output (its lines, each ended by a newline) and exits with the
// status. A command the script does not list gets no answer, so the host's read times out.
// "open dd of=<file>" receives a file on its pipe: the card keeps the bytes (Files) until the host
// ends the message (an out-of-band 1) and then exits with 0, or until the host closes the pipe.
// <Data channel="0|1" samples="file"/> fills a data FIFO of the card with the 32-bit words of a file
// (decimal or 0x hex, separated by white space or commas; '#' starts a comment).
// <Send channel="name">text</Send> sends the text on a channel of the bridge at the start (a hot-plug
// message); with priority="n" it is a syslog record: the priority byte and the text's length (4 bytes)
// come first, and the end of the run prints how much of the channel the host left unread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using HwMgr.Devices;

namespace HadsExample
{
    public sealed class CardScript
    {
        private readonly NonTransparentBridgeDevice m_Bridge;
        private readonly List<KeyValuePair<string, XElement>> m_Commands = new List<KeyValuePair<string, XElement>>();
        private int m_PipeCount;

        private CardScript(NonTransparentBridgeDevice bridge)
        {
            m_Bridge = bridge;
        }

        /// <summary>The files the card received, by their name on the card.</summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        /// <summary>The shell commands the card was sent, oldest first.</summary>
        public List<string> Commands { get; } = new List<string>();

        /// <summary>The channels the card sent syslog records on.</summary>
        public List<string> Records { get; } = new List<string>();

        /// <summary>The bytes the card sent on the channel that the host has not read.</summary>
        public int Unread(string channel)
        {
            return m_Bridge.CardChannel(channel).Unread;
        }

        /// <summary>The scripts started last, by bridge name.</summary>
        public static Dictionary<string, CardScript> Running { get; } = new Dictionary<string, CardScript>();

        /// <summary>Plays the cards of the script file (if it exists) on the bridges of the model built last.</summary>
        public static void Start(string path)
        {
            Running.Clear();
            if (!File.Exists(path))
                return;
            foreach (XElement card in XDocument.Load(path).Root.Elements("Card"))
            {
                string name = (string)card.Attribute("bridge");
                NonTransparentBridgeDevice bridge = HwMgr.HardwareManager.Instance.GetPciDeviceExtension(name, (string)card.Attribute("suffix") ?? "") as NonTransparentBridgeDevice;
                if (bridge == null)
                    throw new Exception("card script: no bridge " + name);
                CardScript script = new CardScript(bridge);
                foreach (XElement command in card.Elements("Command"))
                    script.m_Commands.Add(new KeyValuePair<string, XElement>((string)command.Attribute("text"), command));
                foreach (XElement data in card.Elements("Data"))
                    bridge.CardWriteData((int)data.Attribute("channel"), ReadWords(Path.Combine(Path.GetDirectoryName(path), (string)data.Attribute("samples"))));
                foreach (XElement send in card.Elements("Send"))
                {
                    byte[] text = Encoding.ASCII.GetBytes(send.Value.Trim());
                    if (send.Attribute("priority") != null)
                    {
                        text = new[] { (byte)(int)send.Attribute("priority") }.Concat(BitConverter.GetBytes(text.Length)).Concat(text).ToArray();
                        script.Records.Add((string)send.Attribute("channel"));
                    }
                    bridge.CardChannel((string)send.Attribute("channel")).CardWrite(text);
                }
                Running[name] = script;
                Thread thread = new Thread(script.Run) { IsBackground = true, Name = "Card " + name };
                thread.Start();
            }
        }

        /// <summary>Answers the commands that begin with text with output (lines) and status from now on (a test playing the card).</summary>
        public void Set(string text, string output, int status)
        {
            lock (m_Commands)
            {
                m_Commands.RemoveAll(c => c.Key == text);
                m_Commands.Add(new KeyValuePair<string, XElement>(text, new XElement("Command", new XAttribute("status", status), output)));
            }
        }

        /// <summary>Whether the bridge is still the model's (a new build replaces it and ends the script).</summary>
        private bool Current
        {
            get { return HwMgr.HardwareManager.Instance.GetPciDeviceExtension(m_Bridge.Name, m_Bridge.Suffix) == m_Bridge; }
        }

        private void Run()
        {
            NonTransparentBridgeDevice.NonTransparentBridgeChannel shell = m_Bridge.CardChannel("hostShell-control");
            StringBuilder received = new StringBuilder();
            while (Current)
            {
                byte[] bytes = shell.CardRead(200);
                if (bytes == null)
                    continue;
                received.Append(Encoding.ASCII.GetString(bytes).Replace("\0", ""));
                for (int end = received.ToString().IndexOf('\n'); end >= 0; end = received.ToString().IndexOf('\n'))
                {
                    string line = received.ToString(0, end);
                    received.Remove(0, end + 1);
                    if (line.StartsWith("open "))
                        Answer(shell, line.Substring(5));
                }
            }
        }

        private void Answer(NonTransparentBridgeDevice.NonTransparentBridgeChannel shell, string command)
        {
            lock (Commands)
                Commands.Add(command);
            string pipeName = "pipe" + (m_PipeCount++);
            NonTransparentBridgeDevice.NonTransparentBridgeChannel pipe = m_Bridge.CardChannel(pipeName);
            if (command.StartsWith("dd of="))
            {
                new Thread(() => Receive(pipe, command.Substring(6).Trim())) { IsBackground = true }.Start();
            }
            else
            {
                XElement answer;
                lock (m_Commands)
                    answer = m_Commands.Where(c => command.StartsWith(c.Key)).OrderByDescending(c => c.Key.Length).Select(c => c.Value).FirstOrDefault();
                if (answer == null)
                    return;
                string[] lines = answer.Value.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
                pipe.CardWrite(string.Concat(lines.Select(l => l + "\n")));
                pipe.CardExit((int?)answer.Attribute("status") ?? 0);
            }
            shell.CardWrite(pipeName + "\n");
        }

        private void Receive(NonTransparentBridgeDevice.NonTransparentBridgeChannel pipe, string fileName)
        {
            List<byte> content = new List<byte>();
            while (Current)
            {
                byte[] bytes = pipe.CardRead(100);
                if (bytes != null)
                    content.AddRange(bytes);
                lock (Files)
                    Files[fileName] = content.ToArray();
                bool ended;
                lock (pipe.OutOfBand)
                    ended = pipe.OutOfBand.Contains(1);
                if (bytes == null && ended)
                {
                    pipe.CardExit(0);
                    return;
                }
                if (bytes == null && pipe.IsClosed)
                    return;
            }
        }

        private static int[] ReadWords(string file)
        {
            List<int> words = new List<int>();
            foreach (string line in File.ReadAllLines(file))
            {
                string text = line.Contains('#') ? line.Substring(0, line.IndexOf('#')) : line;
                foreach (string item in text.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    words.Add(item.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? (int)Convert.ToUInt32(item.Substring(2), 16) : int.Parse(item, System.Globalization.CultureInfo.InvariantCulture));
            }
            return words.ToArray();
        }
    }
}
