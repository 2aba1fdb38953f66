using System;
using System.Collections.Generic;

// a player of a session; logs record how the player's group rankings were computed.
[Serializable]
public class User
{
    public string username;
    public string uniqueID = Guid.NewGuid().ToString();
    public List<string> logs = new List<string>();

    public User(string username)
    {
        this.username = username;
    }

    public void AddLog(string log)
    {
        logs.Add(log);
    }
}
