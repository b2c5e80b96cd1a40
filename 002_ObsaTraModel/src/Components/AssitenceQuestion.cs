/*
 * Models one wizard question. The answer is kept as text, and also as an int for INTEGER
 * questions. The TaltanorMessage doubles as the validity flag. Both constructors start with an
 * UNKNOWN message and then run SetAnswer on the default, so a question built without a default
 * starts in ERROR with the missing-input text. SetAnswer marks the message INFO before handling
 * the answer, and turns it into ERROR on empty input, an unknown type or a conversion exception.
 * DataValid reads only that message type, and GetAnswer formats the stored answer by QuestionType.
 */
using ObsaTra.Model;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Components
{
    /// <summary>
    /// One question of the setup wizard: holds its text, the expected answer type, the parsed
    /// answer and an TaltanorMessage whose type tells whether the answer counts as valid.
    /// </summary>
    public class AssitenceQuestion
    {
        public string Question { get; set; }
        public QuestionType QuestionType { get; set; }
        public string AnswerString { get; set; }
        public int AnswerInt { get; set; }
        /// <summary>
        /// Compares upper-cased text against the upper-cased Yes text, so "yes" and "YES" both
        /// count; any other text gives false. AnswerString must be set before reading, since it is
        /// upper-cased directly.
        /// </summary>
        public bool AnswerBool { get { return AnswerString.ToUpper().Equals(Ausgabetexte.Yes.ToUpper()); } }
        public List<string> AvailableAnswers { get; set; }
        public TaltanorMessage TaltanorMessage { get; set; }

        public AssitenceQuestion(string question, QuestionType questionType, string defaultValue = null)
        {
            TaltanorMessage = new TaltanorMessage(MessageType.UNKNOWN, Ausgabetexte.NoDataSelected);
            Question = question;
            QuestionType = questionType;
            SetAnswer(defaultValue);
        }

        /// <summary>
        /// The answer list is filled before the default is applied. SetAnswer stores a SELECTION
        /// answer as given and does not compare it with AvailableAnswers.
        /// </summary>
        public AssitenceQuestion(string question, List<string> avalableAnswers, string defaultValue = null)
        {
            TaltanorMessage = new TaltanorMessage(MessageType.UNKNOWN, Ausgabetexte.NoDataSelected);
            Question = question;
            QuestionType = QuestionType.SELECTION;
            AddAvailableAnswers(avalableAnswers);
            SetAnswer(defaultValue);
        }

        public void SetDefault(string defaultValue)
        {
            SetAnswer(defaultValue);
        }

        /// <summary>
        /// Also makes the added value the current AnswerString without touching TaltanorMessage, so
        /// the validity state stays whatever the last SetAnswer left.
        /// </summary>
        public void AddAvailableAnswer(string value)
        {
            if(AvailableAnswers == null)
            {
                AvailableAnswers = new List<string>();
            }
            AvailableAnswers.Add(value);
            AnswerString = value;
        }

        /// <summary>
        /// Only appends and leaves the current answer as it is. A null list makes AddRange throw.
        /// </summary>
        public void AddAvailableAnswers(List<string> values)
        {
            if (AvailableAnswers == null)
            {
                AvailableAnswers = new List<string>();
            }
            AvailableAnswers.AddRange(values);
        }

        /// <summary>
        /// Differs from SetAnswer: null gives UNKNOWN rather than ERROR. An empty string is
        /// rejected only for STRING questions. For INTEGER, "" reaches Convert.ToInt32, throws, and
        /// ends as ERROR with the exception text.
        /// </summary>
        internal void SetAnswer_X(string answer)
        {
            if (answer == null)
            {
                TaltanorMessage.MessageType = MessageType.UNKNOWN;
                TaltanorMessage.MessageText = Ausgabetexte.NoDataSelected;
                return;
            }
            try
            {
                TaltanorMessage.MessageType = MessageType.INFO;
                TaltanorMessage.MessageText = Ausgabetexte.Select + " " + answer;
                switch (QuestionType)
                {
                    case QuestionType.BOOLEAN:
                        AnswerString = answer;
                        break;
                    case QuestionType.STRING:
                        AnswerString = answer;
                        if (string.IsNullOrEmpty(AnswerString))
                        {
                            TaltanorMessage.MessageType = MessageType.ERROR;
                            TaltanorMessage.MessageText = Ausgabetexte.MissingInput.Replace("{0}", Question);
                        }
                        break;
                    case QuestionType.INTEGER:
                        AnswerString = answer;
                        // AnswerString already holds the raw text here, so for "12a" the
                        // FormatException leaves the text stored while the message turns to ERROR.
                        AnswerInt = Convert.ToInt32(answer);
                        break;
                    case QuestionType.SELECTION:
                        AnswerString = answer;
                        break;
                    default:
                        AnswerString = Ausgabetexte.ErrorInput;
                        TaltanorMessage.MessageType = MessageType.ERROR;
                        TaltanorMessage.MessageText = "UNKNOWN QuestionType";
                        break;
                }
            }
            catch (Exception e)
            {
                TaltanorMessage.MessageType = MessageType.ERROR;
                TaltanorMessage.MessageText = e.Message;
            }
        }

        internal void SetAnswer(string answer)
        {
            // Null and "" are both rejected before any field changes, so the previous answer
            // values survive.
            if (string.IsNullOrEmpty(answer))
            {
                TaltanorMessage.MessageType = MessageType.ERROR;
                TaltanorMessage.MessageText = Ausgabetexte.MissingInput.Replace("{0}", Question);
                return;
            }
            // INFO is set first so that every branch that finishes normally leaves the question
            // valid; only the default branch and the catch overwrite it.
            TaltanorMessage.MessageType = MessageType.INFO;
            TaltanorMessage.MessageText = Ausgabetexte.Select + " " + answer;

            try
            {
                switch (QuestionType)
                {
                    case QuestionType.BOOLEAN:
                        AnswerString = answer;
                        break;
                    case QuestionType.INTEGER:
                        // Parsing comes before storing the text. For "42", AnswerInt becomes 42.
                        // For "abc" or "99999999999", the Format or Overflow exception leaves both
                        // old values unchanged.
                        AnswerInt = Convert.ToInt32(answer);
                        AnswerString = answer;
                        break;
                    case QuestionType.SELECTION:
                        AnswerString = answer;
                        break;
                    case QuestionType.STRING:
                        AnswerString = answer;
                        break;
                    default:
                        TaltanorMessage.MessageType = MessageType.ERROR;
                        TaltanorMessage.MessageText = "UNKNOWN QuestionType";
                        AnswerString = Ausgabetexte.ErrorInput;

                        break;
                }
            }
            catch (Exception e)
            {
                TaltanorMessage.MessageType = MessageType.ERROR;
                TaltanorMessage.MessageText = e.Message;
            }
        }

        internal TaltanorMessage GetTaltanorMessage()
        {
            return TaltanorMessage;
        }

        internal bool DataValid()
        {
            // Only INFO counts; UNKNOWN and ERROR are both invalid.
            return TaltanorMessage.MessageType == MessageType.INFO;
        }

        internal string GetAnswer()
        {
            switch (QuestionType)
            {
                case QuestionType.BOOLEAN:
                    // Returns "True" or "False" from bool.ToString, not the stored yes/no text.
                    return AnswerBool.ToString();
                case QuestionType.STRING:
                    return AnswerString;
                case QuestionType.INTEGER:
                    return AnswerInt.ToString();
                case QuestionType.SELECTION:
                    return AnswerString;
                default:
                    return "UNKNOWN QuestionType";
            }
        }

    }
}
