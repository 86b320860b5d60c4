/*
 * Unity component holding a message, a query and a response as plain strings that callers read and
 * set through paired getters and setters; the two-argument constructor fills message and query and
 * clears the response.
 */
using UnityEngine;

public class Request : MonoBehaviour
{

    public string _message = "";
    public string _query = "";
    public string _response = "";

    public Request()
    {

    }
    public Request(string message, string query)
    {
        _message = message;
        _query = query;
        _response = "";
    }
    public string getMessage()
    {
        return _message;
    }

    public string getQuery()
    {
        return _query;
    }

    public string getResponse()
    {
        return _response;
    }
    public void setQuery(string s)
    {
        _query = s;
    }
    public void setMessage(string s)
    {
        _message = s;
    }

    public void setResponse(string s)
    {
        _response = s;
    }

}
