using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TinyServer.PO
{
    /// <summary>
    /// Task record; scalar fields serialize as XML attributes, while the unread and readed lists
    /// serialize as child elements.
    /// </summary>
    [Serializable]
    public class IMTask
    {
        /// <summary>
        /// 任务ID
        /// </summary>
        [XmlAttribute]
        public string id;
        /// <summary>
        /// 任务创建时间
        /// </summary>
        [XmlAttribute]
        public string time;
        /// <summary>
        /// 任务创建者
        /// </summary>
        [XmlAttribute]
        public string sender;
        /// <summary>
        /// 任务标题
        /// </summary>
        [XmlAttribute]
        public string title;
        /// <summary>
        /// 任务内容
        /// </summary>
        [XmlAttribute]
        public string content;

        /// <summary>
        /// 未读用户（排除已读用户之后的剩余用户）
        /// </summary>
        public List<string> unread = new List<string>();
        /// <summary>
        /// 已读用户（已连接用户中确认收到该任务的用户）
        /// </summary>
        public List<string> readed = new List<string>();
    }

    /// <summary>
    /// Root wrapper so a whole task list can be written and read as one XML document.
    /// </summary>
    [Serializable]
    public class IMTasks
    {
        /// <summary>
        /// Starts empty, so a fresh instance serializes as an empty list rather than a missing
        /// element.
        /// </summary>
        public List<IMTask> tasks = new List<IMTask>();
    }
}
