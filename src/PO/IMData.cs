/*
 * Message records shaped for XML serialization, with each IMData field written as an attribute and
 * IMDatas carrying a list of them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TinyServer.PO
{
    [Serializable]
    public class IMData
    {
        /// <summary>
        /// 消息ID
        /// </summary>
        [XmlAttribute]
        public string id;
        /// <summary>
        /// 消息时间
        /// </summary>
        [XmlAttribute]
        public string time;
        /// <summary>
        /// 发送方
        /// </summary>
        [XmlAttribute]
        public string sender;
        /// <summary>
        /// 消息标题
        /// </summary>
        [XmlAttribute]
        public string title;
        /// <summary>
        /// 消息内容
        /// </summary>
        [XmlAttribute]
        public string content;
    }

    [Serializable]
    public class IMDatas
    {
        /// <summary>
        /// Starts as an empty list rather than null, so callers can add without a check.
        /// </summary>
        public List<IMData> lstData = new List<IMData>();
    }
}
