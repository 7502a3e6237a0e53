/*
 * Accumulates an operation's outcome as separate error, alert and info lists plus a completion
 * flag. WasSuccessful needs completion and zero errors; alerts and info never change it. Results
 * of sub-operations merge through AddOpResult or the params constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModelModification.Operations
{
    public class OpResult
    {
        public OpResult()
        {
            Alerts = new List<Alert>();
            Errors = new List<Error>();
            Info = new List<Info>();
        }
        public OpResult(IEnumerable<Alert> alerts, IEnumerable<Error> errors, bool operationReachedCompletion)
        {
            // Null sequences become empty lists, so the list properties start non-null with every
            // constructor.
            Alerts = alerts?.ToList() ?? new List<Alert>();
            Errors = errors?.ToList() ?? new List<Error>();
            Info = new List<Info>();
            OperationReachedCompletion = operationReachedCompletion;
        }
        public OpResult(IEnumerable<UserMessage> userMessages, bool operationReachedCompletion)
        {
            Alerts = new List<Alert>();
            Errors = new List<Error>();
            Info = new List<Info>();
            AddUserMessages(userMessages);
            OperationReachedCompletion = operationReachedCompletion;
        }
        public OpResult(UserMessage userMessage, bool operationReachedCompletion)
        {
            Alerts = new List<Alert>();
            Errors = new List<Error>();
            Info = new List<Info>();
            AddUserMessage(userMessage);
            OperationReachedCompletion = operationReachedCompletion;
        }
        /// <summary>
        /// Null entries are skipped and messages are concatenated in argument order. The completion
        /// flag is taken as given, not derived from the parts. new OpResult(true) therefore yields
        /// a completed result with empty lists.
        /// </summary>
        public OpResult(bool operationReachedCompletion, params OpResult[] opResults)
        {
            OperationReachedCompletion = operationReachedCompletion;
            Alerts = opResults.Where(r => r != null).SelectMany(r => r.Alerts).ToList();
            Errors = opResults.Where(r => r != null).SelectMany(r => r.Errors).ToList();
            Info = opResults.Where(r => r != null).SelectMany(r => r.Info).ToList();
        }

        public List<Alert> Alerts { get; set; }
        public List<Error> Errors { get; set; }
        public List<Info> Info { get; set; }

        /// <summary>
        /// Errors come first, then alerts; Info is left out, so HasUserMessages is false for an
        /// info-only result.
        /// </summary>
        public IEnumerable<UserMessage> AllUserMessages => Errors.Concat<UserMessage>(Alerts);
        public bool OperationReachedCompletion { get; set; }
        public bool WasSuccessful => OperationReachedCompletion && Errors.Count == 0;

        public bool HasAlerts => Alerts.Count > 0;
        public bool HasError => this.Errors.Count > 0;
        public bool HasUserMessages => AllUserMessages.Any();

        /// <summary>
        /// Routes each message to the list for its runtime type. Null is ignored, and any other
        /// UserMessage subclass throws NotSupportedException.
        /// </summary>
        public void AddUserMessage(UserMessage userMessage)
        {
            if (userMessage == null)
            {
                return;
            }

            if (userMessage is Error errorMessage)
            {
                Errors.Add(errorMessage);
            }
            else if (userMessage is Alert alertMessage)
            {
                Alerts.Add(alertMessage);
            }
            else if (userMessage is Info infoMessage)
            {
                Info.Add(infoMessage);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public void AddInfo(Info infoMessage)
        {
            Info.Add(infoMessage);
        }

        public void AddUserMessages(IEnumerable<UserMessage> userMessages)
        {
            // Enumerates directly, so a null sequence throws; the constructor taking a sequence
            // inherits this.
            foreach (var message in userMessages)
                AddUserMessage(message);
        }

        public void AddOpResult(OpResult opResult)
        {
            opResult.Alerts.ForEach(AddUserMessage);
            opResult.Errors.ForEach(AddUserMessage);
            opResult.Info.ForEach(AddUserMessage);
            // The AND means completion can only be lost by merging, never gained: true merged with
            // false gives false.
            OperationReachedCompletion &= opResult.OperationReachedCompletion;
        }

        public void SetOperationComplete()
        {
            OperationReachedCompletion = true;
        }
        public void SetOperationIncomplete()
        {
            OperationReachedCompletion = false;
        }
    }
}
