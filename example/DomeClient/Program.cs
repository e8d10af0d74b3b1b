// Does an ASCOM client program's part: creates the driver and makes one call a line from
// standard input: "Name" reads a property or calls a method with no argument, "Name=value" sets
// a property, "Name arg ..." calls a method with those arguments. RegisterASCOM and
// UnregisterASCOM get the driver's type, as regasm passes it.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ASCOM.MaestroDome;

namespace DomeClient
{
    public static class Program
    {
        public static void Main()
        {
            Dome dome = new Dome();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                try
                {
                    object result = Call(dome, line.Trim());
                    Console.WriteLine(result is ArrayList ? string.Join(",", ((ArrayList)result).ToArray()) : result ?? "OK");
                }
                catch (Exception e)
                {
                    Exception cause = e is TargetInvocationException ? e.InnerException : e;
                    Console.WriteLine(cause.GetType().FullName + ": " + cause.Message);
                }
            }
            dome.Dispose();
        }

        private static object Call(Dome dome, string line)
        {
            int equals = line.IndexOf('=');
            if (equals > 0)
            {
                PropertyInfo property = typeof(Dome).GetProperty(line.Substring(0, equals).Trim());
                if (property == null)
                    throw new MissingMemberException("Dome", line.Substring(0, equals).Trim());
                property.SetValue(dome, Convert.ChangeType(line.Substring(equals + 1).Trim(), property.PropertyType, CultureInfo.InvariantCulture));
                return null;
            }

            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] args = words.Skip(1).ToArray();
            if (args.Length == 0 && typeof(Dome).GetProperty(words[0]) != null)
                return typeof(Dome).GetProperty(words[0]).GetValue(dome);

            MethodInfo method = typeof(Dome).GetMethods().FirstOrDefault(m => m.Name == words[0]
                && m.GetParameters().Count(p => p.ParameterType != typeof(Type)) == args.Length);
            if (method == null)
                throw new MissingMemberException("Dome", line);
            int next = 0;
            object[] values = method.GetParameters().Select(p => p.ParameterType == typeof(Type)
                ? typeof(Dome)
                : Convert.ChangeType(args[next++], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            return method.Invoke(method.IsStatic ? null : dome, values);
        }
    }
}
