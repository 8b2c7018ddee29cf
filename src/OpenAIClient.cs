/*
 * Sends a list of chat messages to the OpenAI chat completions endpoint and turns the JSON reply
 * into typed objects. Generate converts each Message into a role/content JObject. Send wraps those
 * messages with fixed sampling settings, posts them with the bearer key, and returns the raw body,
 * which Generate then deserializes with Newtonsoft.Json. Response, Usage and Choice mirror the
 * reply's field names so that deserialization can match them.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class OpenAIClient
{
    /// <summary>
    /// The key passed to the constructor, sent as a bearer token on every request.
    /// </summary>
    private string openAIToken;

    public OpenAIClient(string key)
    {
        openAIToken = key;
    }

    private bool _waiting;
    
    public async UniTask<Response> Generate(Message[] messages)
    {
        _waiting = true;

        // Only role and content are copied into the request.
        var requestMessages = messages.Select((x => new JObject() { { "role", x.role }, { "content", x.content } })).ToArray();

        var responseJson = await Send(requestMessages);
        var response = JsonConvert.DeserializeObject<Response>(responseJson);

        _waiting = false;

        Debug.Log(response);

        return response;
    }

    private async UniTask<string> Send(JObject[] input)
    {
        string url = "https://api.openai.com/v1/chat/completions";

        // The model and sampling settings are the same for every call; only the messages vary.
        JObject json = new JObject()
        {
            { "model",  "gpt-3.5-turbo" },
            { "temperature", 0.8f },
            { "top_p", 1 },
            { "presence_penalty", 1 },
            { "messages", new JArray(input) }
        };

        var requestBody = json.ToString();

        Debug.Log(requestBody);

        // Posting an empty string creates the request, then AddJsonToUnityWebRequest replaces its
        // upload handler with the JSON bytes and sets the content type.
        using (UnityWebRequest client = UnityWebRequest.Post(url, string.Empty))
        {
            client.SetRequestHeader("Authorization", "Bearer " + openAIToken);
            client.SetRequestHeader("User-Agent", "hexthedev/openai_api_unity");

            AddJsonToUnityWebRequest(client, requestBody);

            await client.SendWebRequest();

            client.uploadHandler.Dispose();

            // Returns the downloaded body text as it arrived, leaving parsing to Generate.
            var responseText = client.downloadHandler.text;

            Debug.Log(responseText);

            return responseText;
        }
    }

    private void AddJsonToUnityWebRequest(UnityWebRequest client, string json)
    {
        client.SetRequestHeader("Content-Type", "application/json");
        client.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(json));
    }


    [Serializable]
    public class Response 
    {
        public string id;
        /// <summary>
        /// The @ escapes the keyword so that this field matches the reply's "object" key.
        /// </summary>
        public string @object;
        public int created;
        public string model;

        public Usage usage;
        public Choice[] choices;

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        [Serializable]
        public class Usage
        {
            public int prompt_token;
            public int completion_tokens;
            public int total_tokens;
        }

        [Serializable]
        public class Choice
        {
            public Message message;
            public string finish_reason;
            public int index;
        }
    }


    /// <summary>
    /// https://platform.openai.com/docs/guides/chat/introduction
    /// </summary>
    [Serializable]
    public class Message
    {
        public string role;
        [Multiline]
        public string content;

        /// <summary>
        /// Formats the message as role:content for logging.
        /// </summary>
        public override string ToString()
        {
            return role + ":" + content;
        }
    }
}
