#:project ../src
// Sends one query to a running server and prints the reply.
// Usage: dotnet run examples/query.cs -- "KEYS" [PORT]
using SelbeBex.Server;
using System.Net;

int port = args.Length > 1 ? int.Parse(args[1]) : 5000;
Console.WriteLine(new SClient(IPAddress.Loopback, port).ConnectToServer(args[0]));
