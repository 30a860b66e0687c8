/*
 * A WebClient that gives every request made through GetWebRequest a 10000 ms timeout.
 */
using System;
using System.Net;

namespace lib.rssp.exsig;

internal class MyWebClient : WebClient
{
    protected override WebRequest GetWebRequest(Uri uri)
    {
        var request = base.GetWebRequest(uri);
        request.Timeout = 10000;
        return request;
    }
}
