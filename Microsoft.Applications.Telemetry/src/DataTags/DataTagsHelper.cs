/*
 * Collects data tags from a log call's argument array, giving each PII tag its argument position
 * as its key, and applies the collected tags to a record in sequence.
 */
namespace Microsoft.Applications.Telemetry.DataTags
{
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.Applications.Telemetry.DataModels;

    internal static class DataTagsHelper
    {
        public static IEnumerable<IDataTag> FindTags(object[] argsToScan)
        {
            if (argsToScan == null)
            {
                return null;
            }

            // Keys are assigned eagerly, here: a PIITag at index 2, whether bare or inside a
            // wrapper, gets the key "2".
            for (var i = 0; i < argsToScan.Length; i++)
            {
                var element = argsToScan[i];
                if (element is PIITag)
                {
                    ((PIITag)element).UpdateKey(i.ToString());
                }
                else if (element is IDataTagWrapper && (((IDataTagWrapper)element).DataTag is PIITag))
                {
                    ((PIITag)((IDataTagWrapper)element).DataTag).UpdateKey(i.ToString());
                }
            }

            // The returned sequence is lazy, lists bare tags first and unwrapped ones after, and
            // rescans the array each time it is enumerated.
            var wrappedTags = argsToScan.OfType<IDataTagWrapper>().Select(x => x.DataTag);
            return argsToScan.OfType<IDataTag>().Concat(wrappedTags);
        }

        public static void ApplyTags(IEnumerable<IDataTag> tags, Record record)
        {
            // A null from FindTags means there are no tags, so nothing is applied.
            if (tags == null)
            {
                return;
            }

            foreach (var tag in tags)
            {
                tag.ApplyTo(record);
            }
        }
    }
}
