using System;

/// <summary>
/// Wrapper for all the feedback data.
/// </summary>
public class GameFeedbackData
{
    /// <summary>
    /// Type of feedback to show.
    /// </summary>
    public EGameFeedback gameFeedbackType;
    /// <summary>
    /// callback called on feedback screen close.
    /// </summary>
    public Action closeCallback;
    /// <summary>
    /// Specific data sent to the feedback screen.
    /// </summary>
    public object specificData;
}

/// <summary>
/// Wrapper for all the perfect feedback data.
/// </summary>
public class PerfectFeedbackData
{
    /// <summary>
    /// Data sent to the <see cref="ObjectiveFeedback"/>.
    /// </summary>
    public ObjectiveFeedbackData m_ObjectiveFeedbackData;
}
