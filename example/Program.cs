// The example host: it does the host's part on the files beside it. It builds the hardware model
// from devices.Example.xml, constructs the logical hardware objects of hardware.Example.xml (after
// those of the extra hardware files that the setting ExampleHardware names), adds,
// binds, pre-initialises and initialises them, runs the steps given on the command line, prints
// the construction reports and the latch values, and shuts the hardware down.
//
// A step is "Object.Member=value" (sets a field or property) or "Object.Method(arg,...)" (calls a
// method and prints what it returns); "Object.Member" prints a field or property. The object is a
// hardware object or, failing that, a cal file of the data folder, StatusReporter (the published
// instrument status) or SharedTriggerManager (the owners of the shared card-cage trigger lines);
// an argument of a cal-file type names a cal file and one of the signal source type names a
// source by its VISA address. The object "HadsHardwareSettling" is the queue of
// pending settling time. An argument "@name" is the segment list of a sweep of sweeps.Example.xml,
// "@name[i]" one of its segments, or else the object(s) of an argument of arguments.Example.xml;
// "a;b;c" is an array of values ("<file" reads them from a data file), "[n]" a new array of n
// items that the method fills (shown after its result); "Object.A.Method(...)" calls a method of
// member A. A ref or out argument "@name" keeps what the call gives back under that name for later
// steps. The embedded cards behind the bridges answer as card.Example.xml says (CardScript); the
// commands they got and the files they received are printed at the end. A callback (a
// delegate-typed member or argument) is named by a method of Callbacks, which prints each call.
// An argument of a hardware type names a hardware object; "@name.Key" reads the entry Key of a
// table that a call gave back.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using HADS;

namespace HadsExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                // Boards kept out of the default example come from the extra hardware files that the
                // setting ExampleHardware names (comma-separated, beside the host).
                string extra = RegistryAccess.Instance.GetSAPhysicsRegistryValue("ExampleHardware");
                HardwareManager hardwareManager = Start(AppContext.BaseDirectory, extra == null ? new string[0] : extra.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                foreach (string error in HwMgr.HardwareManager.Instance.ErrorList)
                    Console.WriteLine("model error: " + error);
                Console.WriteLine("objects: " + string.Join(", ", hardwareManager.GetHardwareNames()));
                var constructionReports = HadsErrorBuilder.Instance.ConstructionReports;
                foreach (string report in constructionReports)
                    Console.WriteLine("construction report: " + report);

                // A step that fails prints its error; the run goes on and ends with exit code 1.
                int exitCode = 0;
                foreach (string step in args)
                {
                    try
                    {
                        Console.WriteLine(step + " -> " + RunStep(hardwareManager, step));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(step + " -> error: " + ex.Message);
                        exitCode = 1;
                    }
                    // The construction reports that the step added (a re-initialisation's, ...).
                    var added = HadsErrorBuilder.Instance.ConstructionReports;
                    foreach (string report in added.Skip(constructionReports.Count))
                        Console.WriteLine("construction report: " + report);
                    constructionReports = added;
                }
                foreach (string report in HadsErrorBuilder.Instance.Reports)
                    Console.WriteLine("report: " + report);

                string latchFile = Path.Combine(Path.GetTempPath(), "hads-example-latches.csv");
                hardwareManager.PrintLatches(latchFile);
                Console.WriteLine("latches:");
                Console.Write(File.ReadAllText(latchFile));
                PrintEepromLatches();
                PrintCards();

                hardwareManager.ShutdownHardware();
                return exitCode;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("error: " + ex.Message);
                // The bus threads would keep the process alive; Start keeps its manager before it
                // builds, so a start that throws is shut down too.
                if (s_HardwareManager != null)
                    s_HardwareManager.ShutdownHardware();
                return 1;
            }
        }

        /// <summary>
        /// The host's start: builds the model from devices.Example.xml in dir, constructs the objects
        /// of hardware.Example.xml with the LogicalMeasHW types of the HADS assembly, then adds,
        /// binds, pre-initialises and initialises them. The objects of the extra hardware files (in
        /// dir) come first, and an example object of the same name makes way for them.
        /// </summary>
        public static HardwareManager Start(string dir, params string[] extraHardwareFiles)
        {
            HadsErrorBuilder.Instance.Clear();
            // The flatness pieces table is kept per process; each start builds it again from its
            // own pieces file (a second build would add every piece once more).
            FlatnessPieces.getFlatnessPiecesHT().Clear();
            s_Dir = dir;
            s_Sweeps = null;
            s_Arguments = null;
            s_ArgumentValues = null;
            // The cal data ship beside the host unless a setting points elsewhere.
            if (RegistryAccess.Instance.GetSAPhysicsRegistryValue("AlignDataPath") == null)
                Environment.SetEnvironmentVariable("HADS_AlignDataPath", Path.Combine(dir, "caldata"));
            // So do the hardware files (RF model) unless a setting points elsewhere.
            if (RegistryAccess.Instance.GetSAPhysicsRegistryValue("HardwarePath") == null)
                Environment.SetEnvironmentVariable("HADS_HardwarePath", dir);
            HardwareManager hardwareManager = new HardwareManager();
            s_HardwareManager = hardwareManager;
            // The host hands in the installed option codes; this example has none.
            string[] options = new string[0];
            hardwareManager.BuildHardware(dir, "Example", options, new Agilent.Test.Physics.HardwareDiscoveryRequirementsFactory(), 0);
            // The embedded cards behind the model's bridges answer as card.Example.xml says.
            CardScript.Start(Path.Combine(dir, "card.Example.xml"));
            // The product (path, family, model, options, serial number) is set before the objects
            // are made, since their constructors read it.
            PathModelOptions.Instance.Build(dir, "Example", "Example", options, "EX0000001");

            Type[] types = LogicalMeasHW.GetAssembly().GetTypes().Where(t => t.IsSubclassOf(typeof(LogicalMeasHW))).ToArray();
            // A member given by a "type" attribute (a receiver's driver port, ...) may be of any
            // concrete class of the assembly; the hardware classes come first, so their names win.
            types = types.Concat(LogicalMeasHW.GetAssembly().GetTypes().Except(types).Where(t => t.IsClass && !t.IsAbstract && !t.IsNested)).ToArray();
            LogicalMeasHW[] objects = new LogicalMeasHW[0];
            foreach (string file in extraHardwareFiles.Select(f => f.Trim()).Concat(new[] { "hardware.Example.xml" }))
            {
                XmlDocument hardwareXml = new XmlDocument();
                hardwareXml.Load(Path.Combine(dir, file));
                // An object of an extra file takes the place of the example's object of that name.
                LogicalMeasHW[] built = new LhwoBuilder().ConstructHardwareObjects(hardwareXml.DocumentElement, types);
                objects = objects.Concat(built.Where(o => !objects.Any(p => p.Name == o.Name))).ToArray();
            }

            StringBuilder addErrors = new StringBuilder();
            hardwareManager.AddHardware(objects, addErrors);
            if (addErrors.Length > 0)
                throw new Exception(addErrors.ToString());
            hardwareManager.BindHardware();
            // The option limits come from the OptionMap object; Init writes them into the
            // HWCapabilities cal file row, which the bound capability objects listen to.
            PathModelOptions.Instance.Bind(hardwareManager);
            PathModelOptions.Instance.Init();
            // The bound objects listen to their cal files; the host hands each file's rows on.
            foreach (string calFileName in AlignDataFactory.Instance.GetCalFileNames())
                AlignDataFactory.Instance.GetCalFile(calFileName).DoNotify();
            hardwareManager.PreInitHardware();
            hardwareManager.InitHardware();
            return hardwareManager;
        }

        /// <summary>Runs one command-line step on a hardware object and gives its result as text.</summary>
        public static string RunStep(HardwareManager hardwareManager, string step)
        {
            int dot = step.IndexOf('.');
            // The settling queue is one for the whole hardware layer; its steps name it directly.
            object target = step.Substring(0, dot) == "HadsHardwareSettling" ? HadsHardwareSettling.Instance
                : (object)hardwareManager.GetHardware(step.Substring(0, dot), null);
            if (target == null && AlignDataFactory.Instance.GetCalFileNames().Contains(step.Substring(0, dot)))
                target = AlignDataFactory.Instance.GetCalFile(step.Substring(0, dot));
            // The instrument status that the hardware publishes (lock status, reference source, ...).
            if (target == null && step.Substring(0, dot) == "StatusReporter")
                target = StatusReporter.Instance;
            // The owner table of the shared card-cage trigger lines and trigger out gates.
            if (target == null && step.Substring(0, dot) == "SharedTriggerManager")
                target = SharedTriggerManager.Instance;
            // The hardware manager itself (bind again, initialise again, ...).
            if (target == null && step.Substring(0, dot) == "HardwareManager")
                target = hardwareManager;
            // The user amplitude-correction tables.
            if (target == null && step.Substring(0, dot) == "ExternalAmpCorManager")
                target = ExternalAmpCorManager.Instance;
            // An object of the arguments file: "@name" (its first object) or "@name[i]".
            if (target == null && step.StartsWith("@"))
                target = ArgumentObject(step.Substring(1, dot - 1));
            if (target == null)
                throw new Exception("no hardware object " + step.Substring(0, dot));
            string rest = step.Substring(dot + 1);
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
            int open = rest.IndexOf('(');
            int equals = rest.IndexOf('=');
            if (open > 0 && (equals < 0 || open < equals))
            {
                string name = rest.Substring(0, open);
                // "Object.A.Method(...)" calls the method of member A ("A[i]": item i of member A).
                while (name.Contains('.'))
                {
                    string part = name.Substring(0, name.IndexOf('.'));
                    // "Object.A[i].Method(...)" calls a method of item i of member A.
                    if (part.EndsWith("]"))
                        target = ((System.Collections.IList)GetMember(target, part.Substring(0, part.IndexOf('['))))[int.Parse(part.Substring(part.IndexOf('[') + 1, part.Length - part.IndexOf('[') - 2), System.Globalization.CultureInfo.InvariantCulture)];
                    else
                        target = GetMember(target, part);
                    name = name.Substring(name.IndexOf('.') + 1);
                }
                string[] texts = rest.Substring(open + 1, rest.LastIndexOf(')') - open - 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // The first method of that name whose parameters take the arguments.
                MethodInfo method = null;
                object[] values = null;
                foreach (MethodInfo candidate in target.GetType().GetMethods(flags).Where(m => m.Name == name && m.GetParameters().Length == texts.Length))
                {
                    try
                    {
                        values = candidate.GetParameters().Select((p, i) => p.ParameterType.IsByRef ? RefArgument(texts[i].Trim(), p.ParameterType.GetElementType())
                            : Convert(texts[i].Trim(), p.ParameterType)).ToArray();
                        method = candidate;
                        break;
                    }
                    catch (Exception)
                    {
                    }
                }
                if (method == null)
                    throw new Exception("no method " + name + " takes (" + string.Join(",", texts) + ")");
                object result;
                try
                {
                    result = method.Invoke(target, values);
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }
                // What a call gives back in a ref or out argument "@name" is kept under that name.
                ParameterInfo[] parameters = method.GetParameters();
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i].ParameterType.IsByRef && texts[i].Trim().StartsWith("@"))
                    {
                        if (s_ArgumentValues == null)
                            s_ArgumentValues = new System.Collections.Generic.Dictionary<string, object>();
                        s_ArgumentValues[texts[i].Trim().Substring(1)] = values[i];
                    }
                }
                // An argument "[n]" is a new array of n items that the method fills; it is shown after the result.
                string filled = string.Concat(texts.Select((t, i) => IsNewArray(t.Trim()) ? " " + Show(values[i]) : ""));
                return (method.ReturnType == typeof(void) ? "done" : Show(result)) + filled;
            }
            string memberName = equals > 0 ? rest.Substring(0, equals) : rest;
            // "Object.A.B" reads (or sets) member B of member A; "Object.A[i]" item i of member A
            // (also on the way: "Object.A[i].B").
            while (memberName.Contains('.'))
            {
                string part = memberName.Substring(0, memberName.IndexOf('.'));
                if (part.EndsWith("]"))
                    target = ((System.Collections.IList)GetMember(target, part.Substring(0, part.IndexOf('['))))[int.Parse(part.Substring(part.IndexOf('[') + 1, part.Length - part.IndexOf('[') - 2), System.Globalization.CultureInfo.InvariantCulture)];
                else
                    target = GetMember(target, part);
                memberName = memberName.Substring(memberName.IndexOf('.') + 1);
            }
            if (equals < 0 && memberName.EndsWith("]"))
            {
                int bracket = memberName.IndexOf('[');
                int index = int.Parse(memberName.Substring(bracket + 1, memberName.Length - bracket - 2), System.Globalization.CultureInfo.InvariantCulture);
                return Show(((System.Collections.IList)GetMember(target, memberName.Substring(0, bracket)))[index]);
            }
            // "@name.Key" reads the entry Key of a table (a Hashtable a call gave back).
            if (equals < 0 && target is System.Collections.IDictionary && ((System.Collections.IDictionary)target).Contains(memberName))
                return Show(((System.Collections.IDictionary)target)[memberName]);
            MemberInfo member = target.GetType().GetMember(memberName, flags).First();
            Type memberType = member is PropertyInfo ? ((PropertyInfo)member).PropertyType : ((FieldInfo)member).FieldType;
            try
            {
                if (equals > 0)
                {
                    object value = Convert(rest.Substring(equals + 1), memberType);
                    if (member is PropertyInfo) ((PropertyInfo)member).SetValue(target, value);
                    else ((FieldInfo)member).SetValue(target, value);
                }
                // A property that can only be set shows "done".
                if (member is PropertyInfo && !((PropertyInfo)member).CanRead)
                    return "done";
                return Show(member is PropertyInfo ? ((PropertyInfo)member).GetValue(target) : ((FieldInfo)member).GetValue(target));
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        private static bool IsNewArray(string text)
        {
            return text.Length > 2 && text[0] == '[' && text[text.Length - 1] == ']' && text.Substring(1, text.Length - 2).All(char.IsDigit);
        }

        private static object Convert(string text, Type type)
        {
            if (type.IsArray && IsNewArray(text))
                return Array.CreateInstance(type.GetElementType(), int.Parse(text.Substring(1, text.Length - 2), System.Globalization.CultureInfo.InvariantCulture));
            if (text.StartsWith("@"))
                return SweepArgument(text.Substring(1), type);
            // A callback is a method of the host's Callbacks, by name.
            if (typeof(Delegate).IsAssignableFrom(type))
                return Delegate.CreateDelegate(type, typeof(Callbacks), text);
            if (typeof(BaseCalFile).IsAssignableFrom(type))
            {
                if (!AlignDataFactory.Instance.GetCalFileNames().Contains(text))
                    throw new ArgumentException("no cal file " + text);
                BaseCalFile calFile = AlignDataFactory.Instance.GetCalFile(text);
                if (!type.IsInstanceOfType(calFile))
                    throw new ArgumentException(text + " is not a " + type.Name);
                return calFile;
            }
            // A signal source is named by its VISA address, as the source check finds it (an
            // internal source "ILB::..." among the instrument's own, any other by the source library).
            if (type == typeof(Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource) && text != "null")
            {
                Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource source = ((SourceCheck)s_HardwareManager.GetHardware("SourceCheck", null)).CheckCompatibleSource(text);
                if (source == null)
                    throw new ArgumentException("no compatible source at " + text);
                return source;
            }
            // A complex number is written "re:im" (or "re").
            if (type == typeof(Agilent.CommonBaseband.DspLib.Complex))
            {
                string[] parts = text.Split(':');
                return new Agilent.CommonBaseband.DspLib.Complex(double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture),
                    parts.Length > 1 ? double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture) : 0.0);
            }
            // A list of values is written as an array.
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>) || type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>))
                && !text.StartsWith("@"))
                return Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(type.GetGenericArguments()[0]), Convert(text, type.GetGenericArguments()[0].MakeArrayType()));
            // "null" is no object.
            if (text == "null" && !type.IsValueType)
                return null;
            // A hardware object is named by its name.
            if (typeof(LogicalMeasHW).IsAssignableFrom(type))
                return s_HardwareManager.GetHardware(text, null) ?? throw new ArgumentException("no hardware object " + text);
            // A segment of an array is written as the array.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ArraySegment<>))
                return Activator.CreateInstance(type, Convert(text, type.GetGenericArguments()[0].MakeArrayType()));
            // An array of values is written "a;b;c", or "a..b/n" for n values evenly from a to b.
            if (type.IsArray && text.Contains("..") && text.Contains("/"))
            {
                int range = text.IndexOf(".."), slash = text.LastIndexOf('/');
                double first = double.Parse(text.Substring(0, range), System.Globalization.CultureInfo.InvariantCulture);
                double last = double.Parse(text.Substring(range + 2, slash - range - 2), System.Globalization.CultureInfo.InvariantCulture);
                int count = int.Parse(text.Substring(slash + 1), System.Globalization.CultureInfo.InvariantCulture);
                Array values = Array.CreateInstance(type.GetElementType(), count);
                for (int i = 0; i < count; i++)
                    values.SetValue(System.Convert.ChangeType(count == 1 ? first : first + (last - first) * i / (count - 1), type.GetElementType(), System.Globalization.CultureInfo.InvariantCulture), i);
                return values;
            }
            // An array of values may be read from a data file beside the host: "<data/name.txt" (values
            // separated by blanks, commas, semicolons or line ends; a line from '#' on is a comment).
            if (type.IsArray && text.StartsWith("<"))
                return Convert(string.Join(";", File.ReadAllLines(Path.Combine(s_Dir, text.Substring(1)))
                    .Select(line => line.Split('#')[0]).SelectMany(line => line.Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries))), type);
            // An array of values is written "a;b;c".
            if (type.IsArray && type.GetElementType() != typeof(object) && !TypeDescriptor.GetConverter(type).CanConvertFrom(typeof(string)))
            {
                string[] items = text.Split(';');
                Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++)
                    array.SetValue(Convert(items[i].Trim(), type.GetElementType()), i);
                return array;
            }
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        // The folder of the start's files, its hardware manager, and the segment lists of its sweeps file.
        private static string s_Dir;
        private static HardwareManager s_HardwareManager;
        private static System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<SweepSegmentInfo>> s_Sweeps;

        /// <summary>
        /// A sweep argument: "@name" is the segment list of the sweep of that name in
        /// sweeps.Example.xml (as a list or an array), "@name[i]" its segment i. The file is read
        /// once per start, so the steps of one run share the same segments.
        /// </summary>
        private static object SweepArgument(string text, Type type)
        {
            if (s_Sweeps == null)
                s_Sweeps = ReadSweeps(Path.Combine(s_Dir, "sweeps.Example.xml"));
            int open = text.IndexOf('[');
            string name = open < 0 ? text : text.Substring(0, open);
            if (!s_Sweeps.ContainsKey(name))
                return ObjectArgument(name, type);
            System.Collections.Generic.List<SweepSegmentInfo> segments = s_Sweeps[name];
            object value = open >= 0 ? segments[int.Parse(text.Substring(open + 1, text.IndexOf(']') - open - 1), System.Globalization.CultureInfo.InvariantCulture)]
                : type.IsArray ? (object)segments.ToArray() : segments;
            if (!type.IsInstanceOfType(value))
                throw new ArgumentException("@" + text + " is not a " + type.Name);
            return value;
        }

        /// <summary>
        /// An object argument: "@name" is the object of the Argument element of that name in
        /// arguments.Example.xml (built like a sweep segment), or, for a parameter that takes an
        /// array or a list, all its objects. The objects are made once per start, so a later step
        /// can read what an earlier one did to them ("@name[i].Member").
        /// </summary>
        private static object ObjectArgument(string name, Type type)
        {
            if (s_ArgumentValues != null && s_ArgumentValues.ContainsKey(name) && type.IsInstanceOfType(s_ArgumentValues[name]))
                return s_ArgumentValues[name];
            object[] objects = ArgumentObjects(name);
            Type itemType = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
            object value = objects.Length == 1 && type.IsInstanceOfType(objects[0]) ? objects[0] : null;
            if (value == null && itemType != null)
            {
                Array array = Array.CreateInstance(itemType, objects.Length);
                Array.Copy(objects, array, objects.Length);
                value = type.IsInstanceOfType(array) ? array : Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(itemType), array);
            }
            if (!type.IsInstanceOfType(value))
                throw new ArgumentException("@" + name + " is not a " + type.Name);
            // An array or list made of the objects is kept too: a later step reads its items
            // (which the call may have replaced) and hands the same one on.
            if (value != objects[0])
            {
                if (s_ArgumentValues == null)
                    s_ArgumentValues = new System.Collections.Generic.Dictionary<string, object>();
                s_ArgumentValues[name] = value;
            }
            return value;
        }

        /// <summary>
        /// A ref or out argument: "@name" is what an earlier call gave back under that name (or the
        /// object of the arguments file), else nothing; any other text is a value.
        /// </summary>
        private static object RefArgument(string text, Type type)
        {
            if (!text.StartsWith("@"))
                return Convert(text, type);
            string name = text.Substring(1);
            if (s_ArgumentValues != null && s_ArgumentValues.ContainsKey(name))
                return s_ArgumentValues[name];
            XmlElement argument = LoadElements(Path.Combine(s_Dir, "arguments.Example.xml")).FirstOrDefault(e => e.GetAttribute("name") == name);
            return argument == null ? null : Convert(text, type);
        }

        private static System.Collections.Generic.Dictionary<string, object[]> s_Arguments;
        private static System.Collections.Generic.Dictionary<string, object> s_ArgumentValues;

        /// <summary>The objects of the Argument element of that name, made on first use.</summary>
        private static object[] ArgumentObjects(string name)
        {
            if (s_Arguments == null)
                s_Arguments = new System.Collections.Generic.Dictionary<string, object[]>();
            if (!s_Arguments.ContainsKey(name))
            {
                XmlElement argument = LoadElements(Path.Combine(s_Dir, "arguments.Example.xml")).FirstOrDefault(e => e.GetAttribute("name") == name);
                if (argument == null)
                    throw new Exception("no sweep or argument " + name);
                s_Arguments[name] = argument.ChildNodes.OfType<XmlElement>().Select(BuildObject).ToArray();
            }
            return s_Arguments[name];
        }

        /// <summary>One object of an argument as the object of a step: "name" (the first) or "name[i]".</summary>
        private static object ArgumentObject(string text)
        {
            int open = text.IndexOf('[');
            string name = open < 0 ? text : text.Substring(0, open);
            int index = open < 0 ? 0 : int.Parse(text.Substring(open + 1, text.IndexOf(']') - open - 1), System.Globalization.CultureInfo.InvariantCulture);
            if (s_ArgumentValues != null && s_ArgumentValues.ContainsKey(name))
                return s_ArgumentValues[name] is System.Collections.IList ? ((System.Collections.IList)s_ArgumentValues[name])[index] : s_ArgumentValues[name];
            return ArgumentObjects(name)[index];
        }

        /// <summary>
        /// Reads the sweeps file: each Sweep element holds its segments, each object element is a
        /// HADS class by its short name. An object's attributes set its members ("a.b" sets member b
        /// of member a); those named after the parameters of a public constructor are handed to it.
        /// A child element named after a list member holds the objects added to that list, one named
        /// after another member the object of that member.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<SweepSegmentInfo>> ReadSweeps(string path)
        {
            var sweeps = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<SweepSegmentInfo>>();
            foreach (XmlElement sweep in LoadElements(path))
            {
                var segments = new System.Collections.Generic.List<SweepSegmentInfo>();
                foreach (XmlElement element in sweep.ChildNodes.OfType<XmlElement>())
                    segments.Add((SweepSegmentInfo)BuildObject(element));
                sweeps[sweep.GetAttribute("name")] = segments;
            }
            return sweeps;
        }

        private static System.Collections.Generic.IEnumerable<XmlElement> LoadElements(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            return doc.DocumentElement.ChildNodes.OfType<XmlElement>();
        }

        private static object BuildObject(XmlElement element)
        {
            Type type = LogicalMeasHW.GetAssembly().GetTypes().FirstOrDefault(t => t.Name == element.LocalName && !t.IsAbstract);
            if (type == null)
                throw new Exception("no class " + element.LocalName);
            var attributes = element.Attributes.Cast<XmlAttribute>().ToDictionary(a => a.Name, a => a.Value);
            ConstructorInfo constructor = type.GetConstructors()
                .Where(c => c.GetParameters().All(p => attributes.ContainsKey(p.Name)))
                .OrderByDescending(c => c.GetParameters().Length).First();
            object target = constructor.Invoke(constructor.GetParameters().Select(p => Convert(attributes[p.Name], p.ParameterType)).ToArray());
            foreach (var attribute in attributes.Where(a => !constructor.GetParameters().Any(p => p.Name == a.Key)))
            {
                object owner = target;
                string[] path = attribute.Key.Split('.');
                for (int i = 0; i < path.Length - 1; i++)
                    owner = GetMember(owner, path[i]);
                SetMember(owner, path[path.Length - 1], attribute.Value);
            }
            foreach (XmlElement list in element.ChildNodes.OfType<XmlElement>())
            {
                // A child element named after a member that is not a list holds the object of
                // that member (its one child element).
                MemberInfo member = FindMember(target, list.LocalName);
                Type memberType = member is PropertyInfo ? ((PropertyInfo)member).PropertyType : ((FieldInfo)member).FieldType;
                if (!typeof(System.Collections.IList).IsAssignableFrom(memberType))
                {
                    object value = BuildObject(list.ChildNodes.OfType<XmlElement>().First());
                    if (member is PropertyInfo) ((PropertyInfo)member).SetValue(target, value);
                    else ((FieldInfo)member).SetValue(target, value);
                    continue;
                }
                // An array member becomes a new array of the child elements' objects.
                if (memberType.IsArray)
                {
                    object[] built = list.ChildNodes.OfType<XmlElement>().Select(BuildObject).ToArray();
                    Array array = Array.CreateInstance(memberType.GetElementType(), built.Length);
                    Array.Copy(built, array, built.Length);
                    if (member is PropertyInfo) ((PropertyInfo)member).SetValue(target, array);
                    else ((FieldInfo)member).SetValue(target, array);
                    continue;
                }
                System.Collections.IList items = (System.Collections.IList)GetMember(target, list.LocalName);
                // A list member that is still null (a segment's hardware list) is made here.
                if (items == null)
                {
                    items = (System.Collections.IList)Activator.CreateInstance(memberType);
                    if (member is PropertyInfo) ((PropertyInfo)member).SetValue(target, items);
                    else ((FieldInfo)member).SetValue(target, items);
                }
                foreach (XmlElement item in list.ChildNodes.OfType<XmlElement>())
                    items.Add(BuildObject(item));
            }
            return target;
        }

        private static MemberInfo FindMember(object owner, string name)
        {
            MemberInfo member = owner.GetType().GetMember(name, BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(m => m is PropertyInfo || m is FieldInfo);
            if (member == null)
                throw new Exception("no member " + name + " of " + owner.GetType().Name);
            return member;
        }

        private static object GetMember(object owner, string name)
        {
            MemberInfo member = FindMember(owner, name);
            return member is PropertyInfo ? ((PropertyInfo)member).GetValue(owner) : ((FieldInfo)member).GetValue(owner);
        }

        private static void SetMember(object owner, string name, string text)
        {
            MemberInfo member = FindMember(owner, name);
            if (member is PropertyInfo)
                ((PropertyInfo)member).SetValue(owner, Convert(text, ((PropertyInfo)member).PropertyType));
            else
                ((FieldInfo)member).SetValue(owner, Convert(text, ((FieldInfo)member).FieldType));
        }

        /// <summary>Prints the EEPROM latches that were written (hex bytes; an erased byte reads FF), the
        /// transfers made through the JTAG ports and the devices on their chains.</summary>
        private static void PrintEepromLatches()
        {
            StringBuilder text = new StringBuilder();
            foreach (HwMgr.Latches.EepromLatch latch in HwMgr.HardwareManager.Instance.EepromLatches)
            {
                HwMgr.Latches.JtagPort port = latch as HwMgr.Latches.JtagPort;
                if (port != null)
                {
                    if (port.Shifted.Count > 0)
                        text.AppendLine(port.Name + ": " + port.Shifted.Count + " transfers" + Environment.NewLine + "  " + string.Join(Environment.NewLine + "  ", port.Shifted.Take(40)) + (port.Shifted.Count > 40 ? Environment.NewLine + "  ..." : "")
                            + string.Concat(port.Devices.Select(d => Environment.NewLine + "  " + d)));
                    continue;
                }
                byte[] data = new byte[latch.NumBytes];
                latch.Get(data.Length, data, 0);
                if (data.Any(b => b != 0xFF))
                    text.AppendLine(latch.Name + "," + BitConverter.ToString(data).Replace("-", ""));
            }
            if (text.Length > 0)
            {
                Console.WriteLine("eeprom latches:");
                Console.Write(text.ToString());
            }
        }

        /// <summary>Prints the shell commands each scripted card got, the files it received and what the host left unread of its syslog records.</summary>
        private static void PrintCards()
        {
            foreach (var card in CardScript.Running)
            {
                lock (card.Value.Commands)
                    foreach (string command in card.Value.Commands)
                        Console.WriteLine("card " + card.Key + " command: " + command);
                lock (card.Value.Files)
                    foreach (var file in card.Value.Files)
                        Console.WriteLine("card " + card.Key + " file " + file.Key + ": " + BitConverter.ToString(file.Value.Take(64).ToArray()).Replace("-", "") + (file.Value.Length > 64 ? "... (" + file.Value.Length + " bytes)" : ""));
                foreach (string channel in card.Value.Records.Distinct())
                    Console.WriteLine("card " + card.Key + " " + channel + ": " + card.Value.Unread(channel) + " bytes unread");
            }
        }

        private static string Show(object value)
        {
            if (value is System.Collections.IDictionary)
                return "{" + string.Join(", ", ((System.Collections.IDictionary)value).Keys.Cast<object>()
                    .Select(k => Show(k) + "=" + Show(((System.Collections.IDictionary)value)[k])).OrderBy(t => t, StringComparer.Ordinal)) + "}";
            if (value is System.Collections.IEnumerable && !(value is string))
                return "[" + string.Join(", ", ((System.Collections.IEnumerable)value).Cast<object>().Select(Show)) + "]";
            return value == null ? "null" : System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
