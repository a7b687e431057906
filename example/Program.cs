using System;
using System.Linq;
using System.Reflection;

// Prints the message NAME of the Localization class, filled with the VALUEs that follow it.
if (args.Length == 0) {
    Console.WriteLine("Usage: dotnet run --project example -- NAME [VALUE...]");
    return 1;
}
var property = Assembly.Load("Localization").GetExportedTypes().Single().GetProperty(args[0], BindingFlags.Public | BindingFlags.Static);
if (property == null || property.PropertyType != typeof(string)) {
    Console.WriteLine($"Localization has no message named '{args[0]}'.");
    return 1;
}
var text = (string)property.GetValue(null);
Console.WriteLine(args.Length > 1 ? string.Format(text, args[1..]) : text);
return 0;
