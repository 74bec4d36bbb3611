// Stand-in for the phone in a person's hand: starts Brarito, prints its screen and reads touches and keys from standard input.
using System;
using System.IO;
using Brarito.Device;

// The phone keeps its app data between runs unless a folder is named.
var dataDir = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Brarito.Device");
using var phone = new Phone(dataDir);
phone.Start();
Console.WriteLine(phone.Screen());
string line;
// The prompt also tells a program driving the phone that the screen is complete.
while (!phone.Terminated && Prompt() && (line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim() == "")
        continue;
    try
    {
        Console.WriteLine(phone.Do(line));
    }
    catch (Exception ex)
    {
        // The app crashed on that touch; the phone shows the error as Android's log would.
        Console.WriteLine($"! {ex}");
    }
}

static bool Prompt()
{
    Console.Write("> ");
    Console.Out.Flush();
    return true;
}
