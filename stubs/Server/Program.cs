// Stand-in for the content and sign-in servers: starts ContentServer on 127.0.0.1.
// Usage: Server PORT [CONTENT_FOLDER] [USERS_FILE]
using System;
using System.IO;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
        string content = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "content");
        string users = args.Length > 2 ? args[2]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".presentation-server", "users.json");
        using (new ContentServer(port, content, users))
        {
            Console.WriteLine("Serving " + content + " on http://127.0.0.1:" + port + "/ (users in " + users + "); Enter stops.");
            if (Console.ReadLine() == null)
            {
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
