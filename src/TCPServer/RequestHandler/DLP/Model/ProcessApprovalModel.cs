/*
 * Handles decryption-approval workflows: it finds a user's approval process from their default
 * policy's DLP parameters, and converts approval links to and from an XML form. It also filters
 * pending applications down to those an administrator may act on. It records one processor's
 * decision, recomputes each link's result and the application's state, saves the application, and
 * then notifies whoever must act next. The shared DefaultAdmin processor value is used both as the
 * fallback approver and as the marker for applications that a super administrator can always see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using TinyServer.PO.DLP;
using TinyServer.Util;
using TinyServer.Dao;
using TinyServer.PO;
using TinyServer.Model;
using TinyServer.Service.Others;
using TinyServer.TCPServer.RequestHandler.DLP.PO;

namespace TinyServer.TCPServer.RequestHandler.DLP.Model
{
    class ProcessApprovalModel
    {
        /// <summary>
        /// Processor ID used for the fallback single-step approval process; FilterDeApps also uses
        /// it to recognise such processes.
        /// </summary>
        private static string DefaultAdmin = "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF";
        #region Decryption application

        /// <summary>
        /// Decodes the stored parameter block from Base64 into UTF-8 text, parses it as XML and
        /// reads the process attribute of dlp/normal/decrypt. A missing element along that path
        /// throws a NullReferenceException, which the caller catches; a missing attribute yields an
        /// empty string.
        /// </summary>
        private static string GetApprovalProcessIDs(string desID)
        {
            DESBasicPara basic_para = DLPDao.GetDESBasicPara(desID);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(basic_para.para)));
            XmlElement common_norm = (XmlElement)doc.SelectSingleNode("dlp");
            
            XmlElement file_norm =(XmlElement) common_norm.SelectSingleNode("normal");
            XmlElement decrypt_norm = (XmlElement)file_norm.SelectSingleNode("decrypt");
            string approval_process_ids = decrypt_norm.GetAttribute("process");
            return approval_process_ids;
        }

        /// <summary>
        /// Get user decryption approval process according to the userID.
        /// </summary>
        /// <param name="uid"></param>
        /// <returns>If user unsetted it, it will return a default consumer approval process.</returns>
        public static ApprovalProcess GetDLPUserApprovalProcess(string uid)
        {
            ApprovalProcess userDecryptApprovalProcess = null;
            try
            {
                // The ID passed to GetApprovalProcessIDs is the additional field of the user's
                // default policy, so the lookup chain is user, policy, parameter block, process
                // IDs, process.
                userDecryptApprovalProcess = DLPDao.GetApprovalProcess(GetApprovalProcessIDs(PolicyPool.GetInstance().GetPolicyInfo(uid, PolicyInfo.POLICY_TYPE_DEFAULT).additional));
                if (userDecryptApprovalProcess == null)
                {
                    // A null process is turned into an exception so that it takes the same
                    // fallback path as a failed lookup or parse.
                    throw new Exception();
                }
            }
            catch
            {
                // Fallback: one single-type link with index 1 whose only processor is
                // DefaultAdmin, carrying a result of 2 with an empty reason.
                ApprovalResult TempResult = new ApprovalResult { processor = DefaultAdmin, reason = "", result = 2 };
                userDecryptApprovalProcess = new ApprovalProcess();
                ApprovalLink TempLink = new ApprovalLink { index = 1};
                TempLink.processor.Add(DefaultAdmin);
                TempLink.type = ApprovalLink.LINK_TYPE_SINGLE;
                TempLink.approval_result.Add(TempResult);
                userDecryptApprovalProcess.lstLinks.Add(TempLink);
            }

            return userDecryptApprovalProcess;
        }

        public static XmlDocument ConvertObjToXml(List<ApprovalLink> lstLinks)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("approval_process");
            doc.AppendChild(root);
            foreach (ApprovalLink ele in lstLinks)
            {
                XmlElement link = doc.CreateElement("link");
                root.AppendChild(link);
                // The link index is stored under the attribute name rand, and ConvertXmlToObj
                // reads it back from the same name.
                link.SetAttribute("rand", ele.index.ToString());
                link.SetAttribute("name", ele.name);
                link.SetAttribute("result", ele.result.ToString());
                link.SetAttribute("type", ele.type.ToString());
                link.SetAttribute("person", ele.person.ToString());
                // Joins the non-empty processors with a trailing separator. For example, ["a", "",
                // "b"] becomes "a;b;", and ConvertXmlToObj's split with RemoveEmptyEntries turns
                // that back into ["a", "b"].
                string processor = "";
                foreach (string str in ele.processor)
                {
                    if (!string.IsNullOrEmpty(str))
                    {
                        processor += (str + ";");
                    }
                }
                link.SetAttribute("processor", processor);
                // A link with no recorded results gets one result element per non-empty processor,
                // each with result "2" and an empty reason, so every processor has an entry that
                // HandleDecryptionApplication can later update.
                if (ele.approval_result.Count == 0)
                {
                    foreach (string str in ele.processor)
                    {
                        if (!string.IsNullOrEmpty(str))
                        {
                            XmlElement result = doc.CreateElement("result");
                            link.AppendChild(result);
                            result.SetAttribute("processor", str);
                            result.SetAttribute("result", "2");
                            result.SetAttribute("reason", "");
                        }
                    }
                    continue;
                }
                foreach (ApprovalResult res in ele.approval_result)
                {
                    XmlElement result = doc.CreateElement("result");
                    link.AppendChild(result);
                    result.SetAttribute("processor", res.processor);
                    result.SetAttribute("result", res.result.ToString());
                    result.SetAttribute("reason", res.reason);
                }
            }

            return doc;
        }

        public static List<ApprovalLink> ConvertXmlToObj(string xml)
        {
            List<ApprovalLink> lstLinks = new List<ApprovalLink>();
            // Any failure, such as a missing root, a non-numeric rand, type or person, or a child
            // node that is not an element, ends parsing. Links added before the failure are still
            // returned, so the caller may get a partial list or an empty one.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlElement root = (XmlElement)doc.SelectSingleNode("approval_process");
                foreach (XmlNode node in root.ChildNodes)
                {
                    ApprovalLink TempLink = new ApprovalLink
                    {
                        index = int.Parse(((XmlElement)node).GetAttribute("rand")),
                        name = ((XmlElement)node).GetAttribute("name"),
                        type = int.Parse(((XmlElement)node).GetAttribute("type")),
                        person = int.Parse(((XmlElement)node).GetAttribute("person")),
                        result = StringHelper.StringToInt(((XmlElement)node).GetAttribute("result"), 2),
                        processor = ((XmlElement)node).GetAttribute("processor").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList()
                    };

                    foreach (XmlNode result in node.ChildNodes)
                    {
                        ApprovalResult TempResult = new ApprovalResult
                        {
                            processor = ((XmlElement)result).GetAttribute("processor"),
                            result = int.Parse(((XmlElement)result).GetAttribute("result")),
                            reason = ((XmlElement)result).GetAttribute("reason")
                        };
                        TempLink.approval_result.Add(TempResult);
                    }
                    lstLinks.Add(TempLink);
                }
            }
            catch
            {
            }

            return lstLinks;
        }

        public static List<DeApp> FilterDeApps(string adminID, List<DeApp> rawDeApps)
        {
            List<DeApp> validDeApps = new List<DeApp>();
            AdminProfile profile = AdminDao.GetAdminProfile(adminID);

            // An unknown administrator sees no applications.
            if (profile == null)
            {
                return validDeApps;
            }
            
            foreach (DeApp item in rawDeApps)
            {
                //one-link admin is a logic admin.
                if (profile.SuperAdmin && item.lstLinks.Count == 1 && item.lstLinks[0].processor.Count == 1 && item.lstLinks[0].processor[0].Equals(DefaultAdmin))
                {
                    validDeApps.Add(item);
                    continue;
                }
                // In these two states, the administrator sees the application if they are a
                // processor on any link, whatever that link's result.
                if (item.state == DeApp.STATE_NOT_APPROVAL || item.state == DeApp.STATE_WAIT_APPROVAL)
                {
                    bool contains = false;
                    foreach (ApprovalLink link in item.lstLinks)
                    {
                        foreach (string processor in link.processor)
                        {
                            if (processor.Equals(adminID))
                            {
                                contains = true;
                            }
                        }
                    }
                    if (contains)
                    {
                        validDeApps.Add(item);
                    }
                    continue;
                }
                // In state 2, the administrator sees the application only if they are a processor
                // on a link with the pass result, or on the first link whose result is 2. Links
                // with result 0 are skipped, and later links with result 2 are ignored.
                if (item.state == 2)
                {
                    bool contains = false;
                    int invalid_reject_count = 0;
                    foreach (ApprovalLink link in item.lstLinks)
                    {
                        if (link.result != 0)
                        {
                            if (link.result == ApprovalLink.LINK_STATE_PASS)
                            {
                                foreach (string processor in link.processor)
                                {
                                    if (processor.Equals(adminID))
                                    {
                                        contains = true;
                                    }
                                }
                                continue;
                            }

                            if (link.result == 2)
                            {
                                invalid_reject_count++;
                                if (invalid_reject_count == 1)
                                {
                                    foreach (string processor in link.processor)
                                    {
                                        if (processor.Equals(adminID))
                                        {
                                            contains = true;
                                        }
                                    }
                                }
                                continue;
                            }
                        }
                    }
                    if (contains)
                    {
                        validDeApps.Add(item);
                    }
                    continue;
                }
            }
            // Applications in any other state are left out.
            return validDeApps;
        }

        public static void RaiseDeAppNotify(DeApp deApp)
        {
            // In state 2, the administrators listed on the first link with result 2 get the
            // BIT_DEAPP mark. If no link has that result, nobody is marked, and in either case the
            // applicant's session is not touched.
            if (deApp.state == 2)
            {
                foreach (ApprovalLink link in deApp.lstLinks)
                {
                    if (link.result == 2)
                    {
                        foreach (string processor in link.processor)
                        {
                            AdminHelper.UpdateAdminMark(processor, AdminMask.BIT_DEAPP);
                        }
                        return;
                    }
                }
                return;
            }

            // In any other state, the applicant's live session, if one exists, is marked for
            // decryption and saved.
            ClientSession session = ClientSessionPool.GetInstance().GetSession(deApp.uid);
            if (session != null)
            {
                session.SetMark(ClientSession.MARK_DECRYPT);
                SessionDao.UpdateSession(session);
            }
        }

        public static void HandleDecryptionApplication(string guid, int index, ApprovalResult result)
        {
            // Only the link whose index matches is updated. If no link matches, the link results
            // stay as they were, but the state is still recomputed, saved and notified.
            DeApp decryptApplication = DLPDao.GetDecryptionApplication(guid);
            
            //foreach item of approval link.
            foreach(ApprovalLink link in decryptApplication.lstLinks)
            {
                if (link.index == index)
                {
                    int resultCount = link.approval_result.Count;
                    int passCount = 0, rejectCount = 0;
                    foreach (ApprovalResult res in link.approval_result)
                    {
                        // Overwrites the stored result of the entry whose processor matches. If no
                        // entry matches, the counts come only from the existing entries.
                        if (res.processor.Equals(result.processor))
                        {
                            res.reason = result.reason;
                            res.result = result.result;
                        }
                        if (res.result == ApprovalLink.LINK_STATE_PASS)
                        {
                            passCount++;
                        }
                        else if (res.result == 0)
                        {
                            rejectCount++;
                        }
                    }

                    // Single type: the link passes only if every entry passed, fails if any entry
                    // is 0, and otherwise gets 2. For example, 1 pass and 1 reject out of 2 gives
                    // 0.
                    if (link.type == ApprovalLink.LINK_TYPE_SINGLE)
                    {
                        if (passCount == resultCount)
                        {
                            link.result = ApprovalLink.LINK_STATE_PASS;
                        }
                        else if (rejectCount > 0)
                        {
                            link.result = 0; 
                        }
                        else
                        {
                            link.result = 2;
                        }
                    }
                    else if (link.type == ApprovalLink.LINK_TYPE_MULTI)
                    {
                        // Multi type: the link passes once person entries have passed, and fails
                        // once the entries not rejected can no longer reach person. For example,
                        // with person 2, 3 entries, 1 pass and 2 rejects: 3 - 2 = 1 < 2, so the
                        // result is 0.
                        if (passCount >= link.person)
                        {
                            link.result = ApprovalLink.LINK_STATE_PASS;
                        }
                        else
                        {
                            if (resultCount - rejectCount < link.person)
                            {
                                link.result = 0; 
                            }
                            else
                            {
                                link.result = 2;
                            }
                        }
                    }
                }
            }

            //total result of decryption application.
            int passLinkCount = 0;
            // The first link with result 0 sets STATE_NOT_APPROVAL and stops the scan, so
            // passLinkCount cannot then equal the link count.
            foreach (ApprovalLink link in decryptApplication.lstLinks)
            {
                if (link.result == 0)
                {
                    decryptApplication.state = DeApp.STATE_NOT_APPROVAL;
                    break;
                }
                if (link.result == ApprovalLink.LINK_STATE_PASS)
                {
                    passLinkCount++;
                }
            }
            // When every link has passed, including the case of an empty link list, the state
            // becomes STATE_WAIT_APPROVAL. In all other cases without a rejected link, the state
            // stays as loaded.
            if (passLinkCount == decryptApplication.lstLinks.Count)
            {
                decryptApplication.state = DeApp.STATE_WAIT_APPROVAL;
            }

            // The application is saved before notification, so RaiseDeAppNotify works from the
            // recomputed state.
            DLPDao.UpdateDeAppInfo(decryptApplication);
            RaiseDeAppNotify(decryptApplication);
        }

        #endregion
    }
}
