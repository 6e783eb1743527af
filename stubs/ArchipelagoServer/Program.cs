// Stand-in for the multiworld server: command line entry; console lines "send <item>" and "deathlink <source>".
using ArchipelagoServer;

var seedPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "seed.json");
var server = new Server(Seed.Load(seedPath));
server.Start(args.Length > 1 ? int.Parse(args[1]) : 38281);

string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.StartsWith("send ")) server.Give(line.Substring(5).Trim());
    else if (line.StartsWith("deathlink ")) server.SendDeathLink(line.Substring(10).Trim());
    else if (line.Trim().Length > 0) Console.WriteLine("commands: send <item name> | deathlink <source>");
}
// Keep serving after stdin ends, so it can run in the background.
Thread.Sleep(Timeout.Infinite);
