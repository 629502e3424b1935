// Stands in for the phone platform: starts the app and reads one command a line from standard input
// (typed or piped), printing the current page as text after each one.
//   dotnet run --project stubs/PhoneHost -- --server http://127.0.0.1:5080/mobile/ [--prefs FILE]
using PhoneHost;

string server = null, prefs = null;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--server" && i + 1 < args.Length) server = args[++i];
    else if (args[i] == "--prefs" && i + 1 < args.Length) prefs = args[++i];
    else
    {
        Console.Error.WriteLine("usage: PhoneHost [--server URL] [--prefs FILE]");
        return 2;
    }
}

var phone = Phone.Start(server, prefs);
Console.Write(phone.Do(""));
string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line.Length == 0 || line.StartsWith('#')) continue;
    if (Console.IsInputRedirected) Console.WriteLine("> " + line);
    if (line == "quit") break;
    Console.Write(phone.Do(line));
}
return 0;
