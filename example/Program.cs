// The example host: it does the host's part on the files beside it. It builds the hardware model
// from devices.Example.xml, constructs the logical hardware objects of hardware.Example.xml, adds,
// binds, pre-initialises and initialises them, runs the steps given on the command line, prints
// the construction reports and the latch values, and shuts the hardware down.
//
// A step is "Object.Member=value" (sets a field or property) or "Object.Method(arg,...)" (calls a
// method and prints what it returns); "Object.Member" prints a field or property. The object
// "HadsHardwareSettling" is the queue of pending settling time.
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
                HardwareManager hardwareManager = Start(AppContext.BaseDirectory);
                foreach (string error in HwMgr.HardwareManager.Instance.ErrorList)
                    Console.WriteLine("model error: " + error);
                Console.WriteLine("objects: " + string.Join(", ", hardwareManager.GetHardwareNames()));
                foreach (string report in HadsErrorBuilder.Instance.ConstructionReports)
                    Console.WriteLine("construction report: " + report);

                foreach (string step in args)
                    Console.WriteLine(step + " -> " + RunStep(hardwareManager, step));
                foreach (string report in HadsErrorBuilder.Instance.Reports)
                    Console.WriteLine("report: " + report);

                string latchFile = Path.Combine(Path.GetTempPath(), "hads-example-latches.csv");
                hardwareManager.PrintLatches(latchFile);
                Console.WriteLine("latches:");
                Console.Write(File.ReadAllText(latchFile));

                hardwareManager.ShutdownHardware();
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("error: " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// The host's start: builds the model from devices.Example.xml in dir, constructs the objects
        /// of hardware.Example.xml with the LogicalMeasHW types of the HADS assembly, then adds,
        /// binds, pre-initialises and initialises them.
        /// </summary>
        public static HardwareManager Start(string dir)
        {
            HadsErrorBuilder.Instance.Clear();
            // The cal data ship beside the host unless a setting points elsewhere.
            if (RegistryAccess.Instance.GetSAPhysicsRegistryValue("AlignDataPath") == null)
                Environment.SetEnvironmentVariable("HADS_AlignDataPath", Path.Combine(dir, "caldata"));
            HardwareManager hardwareManager = new HardwareManager();
            // The host hands in the installed option codes; this example has none.
            hardwareManager.BuildHardware(dir, "Example", new string[0], new Agilent.Test.Physics.HardwareDiscoveryRequirementsFactory(), 0);

            XmlDocument hardwareXml = new XmlDocument();
            hardwareXml.Load(Path.Combine(dir, "hardware.Example.xml"));
            Type[] types = LogicalMeasHW.GetAssembly().GetTypes().Where(t => t.IsSubclassOf(typeof(LogicalMeasHW))).ToArray();
            LogicalMeasHW[] objects = new LhwoBuilder().ConstructHardwareObjects(hardwareXml.DocumentElement, types);

            StringBuilder addErrors = new StringBuilder();
            hardwareManager.AddHardware(objects, addErrors);
            if (addErrors.Length > 0)
                throw new Exception(addErrors.ToString());
            hardwareManager.BindHardware();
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
            if (target == null)
                throw new Exception("no hardware object " + step.Substring(0, dot));
            string rest = step.Substring(dot + 1);
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
            int open = rest.IndexOf('(');
            int equals = rest.IndexOf('=');
            if (open > 0 && (equals < 0 || open < equals))
            {
                string name = rest.Substring(0, open);
                string[] texts = rest.Substring(open + 1, rest.LastIndexOf(')') - open - 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                MethodInfo method = target.GetType().GetMethods(flags).First(m => m.Name == name && m.GetParameters().Length == texts.Length);
                object[] values = method.GetParameters().Select((p, i) => Convert(texts[i].Trim(), p.ParameterType)).ToArray();
                object result = method.Invoke(target, values);
                return method.ReturnType == typeof(void) ? "done" : Show(result);
            }
            string memberName = equals > 0 ? rest.Substring(0, equals) : rest;
            MemberInfo member = target.GetType().GetMember(memberName, flags).First();
            Type memberType = member is PropertyInfo ? ((PropertyInfo)member).PropertyType : ((FieldInfo)member).FieldType;
            if (equals > 0)
            {
                object value = Convert(rest.Substring(equals + 1), memberType);
                if (member is PropertyInfo) ((PropertyInfo)member).SetValue(target, value);
                else ((FieldInfo)member).SetValue(target, value);
            }
            return Show(member is PropertyInfo ? ((PropertyInfo)member).GetValue(target) : ((FieldInfo)member).GetValue(target));
        }

        private static object Convert(string text, Type type)
        {
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        private static string Show(object value)
        {
            if (value is System.Collections.IEnumerable && !(value is string))
                return "[" + string.Join(", ", ((System.Collections.IEnumerable)value).Cast<object>()) + "]";
            return value == null ? "null" : System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
