/*
 * Runs a persuasion chat in which the player's text goes to one OpenAI chat client, and a second
 * client then judges the recent exchange to decide a win. Start must run first, because it creates
 * and resets the histories and seeds them with the setting and greeting that Generate appends to.
 * chatHistory is the full log the model sees, while visibleChatHistory holds display lines
 * prefixed with speaker names. Once _win is set, Generate ignores further turns.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "ConvinceGame/Asset")]
public class ConvinceGame : ScriptableObject
{
    public enum Role
    {
        system,
        user
    }
    
    [Multiline(8)][SerializeField] private string setting;
    [Multiline(8)][SerializeField] private string reminder;
    [Multiline(5)][SerializeField] private string greeting;
    [SerializeField] private List<OpenAIClient.Message> chatHistory;
    [Multiline][SerializeField] private List<string> visibleChatHistory;
    [Multiline][SerializeField] private string inputField;
    /// <summary>
    /// Chooses whether the typed input is sent with the system role or the user role.
    /// </summary>
    [SerializeField] private Role role;
    [SerializeField] private string aiName = "Karen";
    [SerializeField] private string userName = "You";

    private OpenAIClient _client;

    [Multiline(8)][SerializeField] private string judgeSetting;
    [SerializeField] private List<OpenAIClient.Message> judgeChatHistory;
    private OpenAIClient _judgeClient;
    
    /// <summary>
    /// Only the judge's verdict sets this, and Start clears it; while it is true, Generate returns
    /// at once.
    /// </summary>
    private bool _win;
    private bool _waitingResponse;
    
    public void Start()
    {
        _win = false;
        
        if (_client == null)
        {
            _client = new OpenAIClient("YOUR_OPENAI_API_KEY");
        }
        
        if (_judgeClient == null)
        {
            _judgeClient = new OpenAIClient("YOUR_OPENAI_API_KEY");
        }

        if (chatHistory == null)
        {
            chatHistory = new List<OpenAIClient.Message>();
        }
        
        chatHistory.Clear();

        if (visibleChatHistory == null)
        {
            visibleChatHistory = new List<string>();

        }
        
        visibleChatHistory.Clear();

        if (judgeChatHistory == null)
        {
            judgeChatHistory = new List<OpenAIClient.Message>();
        }
        
        judgeChatHistory.Clear();
        
        
        var systemMessage = new OpenAIClient.Message() { role = "system", content = setting };
        chatHistory.Add(systemMessage);
        
        // The greeting carries the aiName prefix in both histories, so the model sees the same
        // speaker-labelled text that is displayed.
        var greetingMessage = new OpenAIClient.Message() { role = "assistant", content = $"{aiName}:{greeting}" };
        chatHistory.Add(greetingMessage);
        visibleChatHistory.Add(greetingMessage.content);
    }
    
    /// <summary>
    /// Expects Start to have run, since chatHistory, visibleChatHistory and judgeChatHistory are
    /// used here without null checks.
    /// </summary>
    public async void Generate()
    {
        if (_win)
        {
            return;
        }
        
        _waitingResponse = true;
        
        
        if (_client == null)
        {
            _client = new OpenAIClient("YOUR_OPENAI_API_KEY");
        }

        var message = new OpenAIClient.Message() { role = role == Role.system ? "system" : "user", content = inputField};
        // The input is cleared as soon as it is captured, before any request is awaited.
        inputField = string.Empty;
        chatHistory.Add(message);
        visibleChatHistory.Add($"{userName}:{message.content}");
        
        var response = await _client.Generate(chatHistory.ToArray());
        // Only the first choice is kept. Adding it to chatHistory means the next request includes
        // this reply.
        chatHistory.Add(response.choices[0].message);
        // A null reply content is shown as an empty line.
        visibleChatHistory.Add(response.choices[0].message.content ?? string.Empty);
        
        
        // 简单的调用，只给最近的5条非系统消息做判断
        
        var recentMessages = new List<OpenAIClient.Message>();

        var count = 5;
        // Walks backwards collecting up to five non-system entries. For example, a history of
        // system, greeting, user and reply yields three.
        for (int i = chatHistory.Count - 1; i >= 0; i--)
        {
            if (count <= 0)
            {
                break;
            }
            
            if (chatHistory[i].role != "system")
            {
                recentMessages.Add(chatHistory[i]);
                count--;
            }
        }

        // Restores oldest-first order before joining, so each message becomes one line of a plain
        // transcript with no role labels.
        recentMessages.Reverse();

        var combinedContent = string.Empty;

        foreach (var recentMessage in recentMessages)
        {
            combinedContent += recentMessage.content + "\n";
        }

        
        var judgeMessage = new OpenAIClient.Message() { role = "user", content = combinedContent };

        // The judge history is rebuilt every turn, so the judge sees only its setting and the
        // current excerpt, never its earlier verdicts.
        judgeChatHistory.Clear();

        judgeChatHistory.Add(new OpenAIClient.Message() { role = "system", content = judgeSetting });
        judgeChatHistory.Add(judgeMessage);

        if (_judgeClient == null)
        {
            _judgeClient = new OpenAIClient("YOUR_OPENAI_API_KEY");
        }

        var judgeResponse = await _judgeClient.Generate(judgeChatHistory.ToArray());
        judgeChatHistory.Add(judgeResponse.choices[0].message);

        // A win requires the verdict to begin with this fixed marker text; any other reply leaves
        // the game running.
        if (judgeResponse.choices[0].message.content.StartsWith("满足"))
        {
            _win = true;
        }

        _waitingResponse = false;
    }
}
