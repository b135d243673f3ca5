using FrimaEngine;

/// <summary>
/// Model wrapper to store the actual
/// model with the subpanel (Item and header) to instanciate
/// return by the call back "GetSubPanelModelObj"
/// </summary>
public class DataModelScroll
{
    //the path of the panel to associate and instanciate
    public RData m_PanelScrollRef;

    // the actually datamodel
    //ex : HeaderPanel + HeaderScrollUnic , DataModelScroll.m_Model = "The object-name I want to instanciate"
    public object m_InfoModel;

    public DataModelScroll()
    {
        m_PanelScrollRef = null;
        m_InfoModel = null;
    }

    public DataModelScroll(RData a_RData, object a_InfoModel)
    {
        m_PanelScrollRef = a_RData;
        m_InfoModel = a_InfoModel;
    }

    /// <summary>
    /// Shallow copy: both wrappers share the same RData and model references, so edits made through
    /// the model object show in both. A null argument throws.
    /// </summary>
    public DataModelScroll(DataModelScroll a_DataModelScroll)
    {
        m_PanelScrollRef = a_DataModelScroll.m_PanelScrollRef;
        m_InfoModel = a_DataModelScroll.m_InfoModel;
    }

}
