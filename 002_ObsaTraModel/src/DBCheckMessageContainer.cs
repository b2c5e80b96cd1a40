/*
 * Collects message containers in the order they are added and answers questions across all of
 * them: a text report, whether any message carries a given text, and whether any container reports
 * an error. Containers can only be added, so every query sees everything added so far.
 */
using System.Collections.Generic;

namespace ObsaTra.Model
{

    internal class DBCheckMessageContainer
    {
        private readonly List<TaltanorMessageContainer> taltanorMessageContainers;
        public DBCheckMessageContainer()
        {
            taltanorMessageContainers = new List<TaltanorMessageContainer>();
        }

        internal void AddMessage(TaltanorMessageContainer taltanorMessageContainer)
        {
            taltanorMessageContainers.Add(taltanorMessageContainer);
        }

        internal List<string> ReportStringList()
        {
            // Each container yields six lines: banner, indented Info, banner, blank, the message
            // text, blank; with no containers the list is empty.
            var returnValue = new List<string>();
            foreach (var taltanorMessageContainer in taltanorMessageContainers)
            {
                returnValue.Add("======================================================");
                returnValue.Add("   " + taltanorMessageContainer.Info);
                returnValue.Add("======================================================");
                returnValue.Add("");
                returnValue.Add(taltanorMessageContainer.GetMessageErrorWarning(true, int.MaxValue));
                returnValue.Add("");
            }
            return returnValue;
        }

        internal bool ContainsMessageText(string messageText)
        {
            foreach (var taltanorMessageContainer in taltanorMessageContainers)
            {
                foreach (var message in taltanorMessageContainer.Messages)
                {
                    // String == compares exactly and case-sensitively; the first hit ends both
                    // loops.
                    if(message.MessageText == messageText)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal bool HasErrorMessages()
        {
            foreach (var taltanorMessageContainer in taltanorMessageContainers)
            {
                if (taltanorMessageContainer.HasError())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
