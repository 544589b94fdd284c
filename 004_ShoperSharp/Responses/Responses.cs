/*
 * Classes that the shop REST API's JSON responses are read into: the auth token, one page of a
 * list, an error, and a bulk call with its per-item results. Property names match the JSON field
 * names, so they bind without renaming attributes.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace ShoperSharp.Responses
{
    /// <summary>
    /// Odpowiedź POST /webapi/rest/auth.
    /// </summary>
    public class AuthResponse
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string token_type { get; set; }
    }

    /// <summary>
    /// Strona listy zasobu: count, pages, page, list.
    /// </summary>
    public class ListResponse<T>
    {
        public int count { get; set; }
        public int pages { get; set; }
        public int page { get; set; }
        /// <summary>
        /// Starts as an empty list, so a response that has no list field still gives a usable list.
        /// </summary>
        public List<T> list { get; set; } = new List<T>();
    }

    public class ErrorResponse
    {
        public string error { get; set; }
        public string error_description { get; set; }
    }

    /// <summary>
    /// Odpowiedź POST /webapi/rest/bulk.
    /// </summary>
    public class BulkResponse
    {
        public bool errors { get; set; }
        public List<BulkItemResponse> items { get; set; } = new List<BulkItemResponse>();
    }

    public class BulkItemResponse
    {
        public int code { get; set; }
        /// <summary>
        /// Kept as a raw JsonElement, so each item's body can be read later according to its own
        /// type.
        /// </summary>
        public JsonElement body { get; set; }
        public string id { get; set; }
    }
}
