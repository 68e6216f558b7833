/*
 * Stands in for the local chat model server (llama-server with the dorterel-local model), which
 * can't be had here. It listens on 127.0.0.1:8080 only and serves the two calls the game makes:
 * GET /v1/models lists the one model id "dorterel-local", and POST /v1/chat/completions answers a
 * chat-completions request with one choice. No model runs: the reply is made from the request's
 * last user message. A request whose system message asks for a JSON object gets the flat object
 * VillageReplyProtocol059.TryParse reads ({schema, speech, intent, targetPersonId}), its intent
 * "none" where the request says "intent none", else picked from the whole words of that message,
 * and its speech kept under the fewest words and characters the request allows; any other request
 * gets a short plain line.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

static class LocalAI
{
    // Checked in order; the first intent with a word in the message wins, else "none".
    static readonly (string intent, string[] words)[] Intents =
    {
        ("eat", new[] { "hungry", "food", "eat", "meal", "starving" }),
        ("drink", new[] { "thirsty", "water", "drink" }),
        ("rest", new[] { "tired", "rest", "sleep", "exhausted" }),
        ("home", new[] { "home", "house", "shelter" }),
        ("help", new[] { "help", "hurt", "sick" }),
        ("work", new[] { "work", "job", "build", "farm" }),
        ("explore", new[] { "explore", "wander", "travel", "look around" }),
        ("social", new[] { "talk", "friend", "chat", "together" }),
    };

    static void Main()
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:8080/");
        listener.Start();
        Console.WriteLine("Local model stand-in listening on http://127.0.0.1:8080/");
        while (listener.IsListening)
        {
            HttpListenerContext context = listener.GetContext();
            try { Serve(context); }
            catch (Exception e) { Console.Error.WriteLine(e.Message); }
            finally { context.Response.Close(); }
        }
    }

    static void Serve(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath, verb = context.Request.HttpMethod;
        if (verb == "GET" && path == "/v1/models")
        {
            Send(context, 200, new JsonObject { ["object"] = "list", ["data"] = new JsonArray(new JsonObject { ["id"] = "dorterel-local", ["object"] = "model", ["owned_by"] = "local" }) });
            return;
        }
        if (verb != "POST" || path != "/v1/chat/completions") { Send(context, 404, new JsonObject { ["error"] = "not found" }); return; }
        JsonArray messages;
        try
        {
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            messages = JsonNode.Parse(body)?["messages"] as JsonArray;
        }
        catch (JsonException) { messages = null; }
        string last = messages?.LastOrDefault(m => (string)m?["role"] == "user")?["content"]?.GetValue<string>();
        if (last == null) { Send(context, 400, new JsonObject { ["error"] = "the body needs a messages list with a user message" }); return; }
        bool structured = messages.Any(m => (string)m?["role"] == "system" && ((string)m["content"] ?? "").Contains("JSON object"));
        string content = structured ? StructuredReply(last, string.Join("\n", messages.Select(m => (string)m?["content"]))) : "You said: " + Shorten(last, 120);
        Send(context, 200, new JsonObject
        {
            ["object"] = "chat.completion",
            ["model"] = "dorterel-local",
            ["choices"] = new JsonArray(new JsonObject { ["index"] = 0, ["finish_reason"] = "stop", ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = content } }),
        });
    }

    // asked is the whole request's text, where the game states the intent and length it wants.
    static string StructuredReply(string message, string asked)
    {
        bool none = Regex.IsMatch(asked, @"\bintent none\b", RegexOptions.IgnoreCase);
        string intent = none ? "none" : Intents.FirstOrDefault(i => i.words.Any(w => Regex.IsMatch(message, @"\b" + w + @"\b", RegexOptions.IgnoreCase))).intent ?? "none";
        string speech = (intent == "none" ? "I hear you: " : "I could " + intent + " now. You asked: ") + Shorten(message, 200);
        speech = string.Join(" ", speech.Split(' ').Take(Limit(asked, "words")));
        speech = speech.Substring(0, Math.Min(speech.Length, Limit(asked, "characters"))).TrimEnd();
        return new JsonObject { ["schema"] = 1, ["speech"] = speech, ["intent"] = intent, ["targetPersonId"] = -1 }.ToJsonString();
    }

    // The smallest "N words" or "N characters" in the request, less one so "under N" holds too.
    static int Limit(string asked, string unit)
    {
        return Regex.Matches(asked, @"(\d+) " + unit).Select(m => int.Parse(m.Groups[1].Value) - 1).DefaultIfEmpty(int.MaxValue).Min();
    }

    // One line without the markup characters the game's speech check refuses, cut to fit.
    static string Shorten(string text, int limit)
    {
        string plain = new string(text.Where(c => !char.IsControl(c) && "{}[]<>*`".IndexOf(c) < 0).ToArray()).Trim().TrimEnd('.', '!', '?');
        return plain.Length <= limit ? plain : plain.Substring(0, limit);
    }

    static void Send(HttpListenerContext context, int status, JsonNode body)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
    }
}
