// Does the Flynet Viewer server's part for the SendFile macro: lists it and runs it for one user.
// Usage: dotnet run --project examples/SendFileHost -- <userID> [attribute=value ...]
using System;
using System.Collections.Generic;
using System.Linq;
using FVMacros;
using Viewer;

// Each argument after the user ID splits at its first '='; one without '=' gets an empty value,
// and a repeated name makes ToDictionary throw.
var attributes = args.Skip(1).Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => a.Length > 1 ? a[1] : "");
var host = new MacroHost(args[0], attributes);
var macro = new SendFile(host);
Console.WriteLine($"Macro {macro.name}: {macro.description}, version {macro.version}, hosts {string.Join(",", macro.hostNames)}");
MacroRunResult result = macro.run();
Console.WriteLine($"Result: {result}, status: {host.macroStatus}");
