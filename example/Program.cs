// The start: does the plug-in loader's part (creates the plug-in) and the engine's (runs frames), then
// lets a person play the stand-in game one typed command a line: "<action> [argument]".
using System;
using System.Linq;
using System.Reflection;
using IAmYourBeastArchipelago.Core;
using UnityEngine;

new GameObject("BepInEx_Manager").AddComponent<Plugin>();
Console.WriteLine(Actions.Boot());
var actions = typeof(Actions).GetMethods(BindingFlags.Public | BindingFlags.Static);
Console.WriteLine($"Commands: {string.Join(", ", actions.Select(a => a.Name.ToLowerInvariant()))}");
for (string line; (line = Console.ReadLine()) != null;)
{
    var parts = line.Trim().Split(' ', 2);
    var action = actions.FirstOrDefault(a => a.Name.Equals(parts[0], StringComparison.OrdinalIgnoreCase));
    if (action == null) { Console.WriteLine($"Commands: {string.Join(", ", actions.Select(a => a.Name.ToLowerInvariant()))}"); continue; }
    var parameters = action.GetParameters();
    var arguments = parameters.Length == 0 ? null : new[] { parts.Length > 1 ? parts[1] : parameters[0].HasDefaultValue ? parameters[0].DefaultValue : "" };
    string text;
    try { text = (string)action.Invoke(null, arguments); }
    catch (TargetInvocationException e) { text = $"That did not work: {e.InnerException.Message}"; }
    Host.RunFrame();
    Console.WriteLine(text);
}
