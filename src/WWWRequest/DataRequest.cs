/*
 * Carries one request's URL, caller data and callback out, and brings the response text, error and
 * raw bytes back.
 */
using System;

namespace net.priririx.words.WWWRequest
{
    public class DataRequest
    {
        public string url;
        public string response;
        public string error;
        public object[] data;
        public Action<DataRequest> callback;
        public byte[] bytes;
    }
}
