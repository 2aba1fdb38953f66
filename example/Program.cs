using System;
using System.IO;

// The start: a FlipChart session on this machine, played by typed commands, one a line.
public static class Program
{
    public static void Main(string[] args)
    {
        string pageQueuePath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "PageQueue.json");
        Session session = new Session(pageQueuePath, "Database");
        Console.WriteLine("Commands: join NAME, click NAME BUTTON, drag NAME FROM TO, slide NAME N VALUE, wait SECONDS, show NAME, quit");

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.Write(session.Execute(line));
        }
    }
}
