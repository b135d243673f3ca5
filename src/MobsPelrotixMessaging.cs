/*
 * Holds the client's queue of pending messages from the messaging service. Init must run first: it
 * creates the list and starts fetching read messages. The read-message callback then issues the
 * unread request before appending its own batch, and both batches land in the same list. Deletion
 * is split between a server request and a local removal. ShowMessage passes the first pending
 * message to a popup.
 */
using Pelrotix.Messaging;
using Pelrotix.Impl.Json;
using FrimaEngine;
using System.Collections.Generic;
using System.Text;

public class MobsPelrotixMessaging
{
    List<PelrotixMessage> m_Messages;

    public void Init()
    {
        m_Messages = new List<PelrotixMessage>();
        FetchReadMessages();
    }

    public bool IsMessagePending()
    {
        return m_Messages.Count > 0;
    }

    public PelrotixMessage GetFirstMessage()
    {
        if (m_Messages.Count > 0)
        {
            return m_Messages[0];
        }

        return null;
    }

    /// <summary>
    /// Only asks the server to delete the message; the local queue is unchanged until DeleteMessage
    /// is called.
    /// </summary>
    public Promise<Void> RequestDeleteMessage(PelrotixMessage aMessage)
    {
        return PelrotixAPI.MessagingService.DeleteMessage(aMessage.Id);
    }

    public void DeleteMessage(PelrotixMessage aMessage)
    {
        m_Messages.Remove(aMessage);
    }

    /// <summary>
    /// Null or empty results are ignored; otherwise the batch is appended after any messages
    /// already queued.
    /// </summary>
    void ProcessFetchedMessages(IList<PelrotixMessage> aList)
    {
        if (aList != null && aList.Count > 0)
        {
            m_Messages.AddRange(aList);
        }
    }

    // Fetching unread messages
    void FetchUnreadMessages()
    {
        PelrotixAPI.MessagingService
            .FetchUnreadMessages()
            .Then(OnFetchUnreadMessages);
    }

    void OnFetchUnreadMessages(IList<PelrotixMessage> aList)
    {
        ProcessFetchedMessages(aList);
    }

    // Fetching read already read messages
    void FetchReadMessages()
    {
        PelrotixAPI.MessagingService
            .FetchReadMessages()
            .Then(messages => {
                FetchUnreadMessages();
                OnFetchReadMessages(messages);
            });
    }

    void OnFetchReadMessages(IList<PelrotixMessage> aList)
    {
        ProcessFetchedMessages(aList);
    }

    /// <summary>
    /// Formats each dictionary entry as key='value' followed by a space, so a=1 and b=2 give "a='1'
    /// b='2' " with a trailing space.
    /// </summary>
    public string PayloadToString(FValue payload)
    {
        string keyValueFormat = "{0}='{1}' ";
        StringBuilder payloadString = new StringBuilder();
        foreach (KeyValuePair<string, FValue> keyValuePair in payload.DictItems)
        {
            payloadString.AppendFormat(keyValueFormat, keyValuePair.Key, keyValuePair.Value);
        }

        return payloadString.ToString();
    }

    /// <summary>
    /// Both the success and failure handlers are empty, so the caller gets no result either way.
    /// </summary>
    public void SendMessage(string target, string textValue)
    {
        MessageValue<string> message = new MessageValue<string>(textValue);

        PelrotixAPI.MessagingService
            .SendMessage(target, message)
            .Then(o => // Message was successfully sent
            {
            })
            .Catch(ex => // An exception occurred
            {
            });
    }


    /// <summary>
    /// The pending check uses this instance's list, while the message shown comes from
    /// ServerManager's Messaging. Returns true only when a popup was requested.
    /// </summary>
    public bool ShowMessage(System.Action aCallback)
    {
        if (IsMessagePending())
        {
            PelrotixMessage firstMessage = ServerManager.Instance.Messaging.GetFirstMessage();            
            PopupManagerMobs.Instance.ShowPelrotixMessagePopup(firstMessage , aCallback);

            return true;
        }
        return false;
    }
}
