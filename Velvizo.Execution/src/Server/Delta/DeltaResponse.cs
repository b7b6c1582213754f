/*
 * Builds the payload that reports a result code and a list of deltas, then serializes it to JSON
 * with Json.NET. One constructor carries only a code and leaves List null; the other marks
 * success, snapshots a delta queue and keeps either every delta or just those whose SendAfterLoad
 * returns true.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Velvizo.Execution.Server.Delta
{
    [Serializable]
    internal sealed class DeltaResponse
    {
        private DeltaResponseCode _code;
        private string _error;
        private IDelta[] _list;

        public DeltaResponseCode Code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
            }
        }

        public string Error
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
            }
        }

        public IDelta[] List
        {
            get
            {
                return _list;
            }
            set
            {
                _list = value;
            }
        }

        public DeltaResponse(DeltaResponseCode code)
        {
            Code = code;
        }

        public DeltaResponse(Queue<IDelta> queue, DeltaFlushType type)
        {
            Code = DeltaResponseCode.Success;
            // ToArray copies the deltas in queue order without dequeuing them, so the caller's
            // queue is left intact.
            IDelta[] complete = queue.ToArray();
            if (type == DeltaFlushType.All)
            {
                List = complete;
            }
            else
            {
                // Any flush type other than All filters the deltas; for example, a set-address-bar
                // delta followed by a remove-class delta leaves only the first.
                List = Filter(complete);
            }
        }

        private IDelta[] Filter(IDelta[] complete)
        {
            List<IDelta> list = new List<IDelta>();

            foreach (IDelta delta in complete)
            {
                if (delta.SendAfterLoad())
                {
                    list.Add(delta);
                }
            }

            return list.ToArray();
        }

        public string ToJSON()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
