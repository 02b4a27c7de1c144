/*
 * The single Commands instance is reused for every line, so any state it keeps carries over
 * between calls. No failure ends the loop: a missing method, a bad argument or an exception inside
 * the call is printed as "Name !! Type: message", and reading continues.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using AutoCADInterface;

// Reads lines "Method<TAB>arg<TAB>arg..." from standard input, calls that public method of one Commands
// and prints "Method -> result" with "name=value" for each out or ref parameter.
Commands commands = new Commands();
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim().Length == 0)
    {
        continue;
    }

    string[] parts = line.Split('\t');
    string[] arguments = parts.Skip(1).Select(arg => arg == "<null>" ? null : arg).ToArray();
    // The first method GetMethods returns with this name that fits the argument count wins: it
    // must have at least that many non-out parameters and at most that many required ones, so
    // M(string a, int b = 0, out int c) matches one or two arguments. Parameter types are not
    // compared.
    MethodInfo method = typeof(Commands).GetMethods(BindingFlags.Public | BindingFlags.Instance)
        .FirstOrDefault(m => m.Name == parts[0] && InputCount(m) >= arguments.Length && m.GetParameters().Count(p => !p.IsOut && !p.IsOptional) <= arguments.Length);
    if (method == null)
    {
        Console.WriteLine($"{parts[0]} !! MissingMethodException: no public method {parts[0]} taking {arguments.Length} argument(s)");
        continue;
    }

    try
    {
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        int next = 0;
        for (int i = 0; i < parameters.Length; i++)
        {
            if (parameters[i].IsOut)
            {
                continue;
            }
            // Arguments fill the non-out parameters from left to right, and trailing parameters
            // with no argument take their default values.
            values[i] = next < arguments.Length ? Convert(arguments[next++], parameters[i].ParameterType) : parameters[i].DefaultValue;
        }

        object result = method.Invoke(commands, values);
        StringBuilder output = new StringBuilder($"{method.Name} -> {(method.ReturnType == typeof(void) ? "(void)" : Format(result))}");
        for (int i = 0; i < parameters.Length; i++)
        {
            // Invoke writes out and ref results back into values, so the printed values are the
            // ones after the call.
            if (parameters[i].ParameterType.IsByRef)
            {
                output.Append($"\t{parameters[i].Name}={Format(values[i])}");
            }
        }
        Console.WriteLine(output);
    }
    catch (TargetInvocationException exc)
    {
        // An exception thrown inside the method arrives wrapped, so the inner one is reported.
        Console.WriteLine($"{method.Name} !! {exc.InnerException.GetType().Name}: {Format(exc.InnerException.Message.Trim())}");
    }
    catch (Exception exc)
    {
        Console.WriteLine($"{method.Name} !! {exc.GetType().Name}: {Format(exc.Message.Trim())}");
    }
}

static int InputCount(MethodInfo method)
{
    return method.GetParameters().Count(p => !p.IsOut);
}

static object Convert(string value, Type type)
{
    // A ref parameter has a by-ref type and int? unwraps to int, so "5" converts for either.
    Type target = type.IsByRef ? type.GetElementType() : type;
    target = Nullable.GetUnderlyingType(target) ?? target;
    if (value == null)
    {
        return null;
    }
    if (target == typeof(Guid))
    {
        return Guid.Parse(value);
    }
    if (target == typeof(IntPtr))
    {
        return new IntPtr(long.Parse(value, CultureInfo.InvariantCulture));
    }
    if (target.IsEnum)
    {
        return Enum.Parse(target, value);
    }
    return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
}

static string Format(object value)
{
    // Escaping newlines keeps each result on one output line.
    return System.Convert.ToString(value, CultureInfo.InvariantCulture)?.Replace("\n", "\\n") ?? "<null>";
}
