using System.Diagnostics.Tracing;

namespace Keysight.HiSlip.Client.Logging
{
   /// <summary>
   /// Each task has its own value, so the Execute and Query events can be told apart by task.
   /// </summary>
   internal static class Tasks
   {
      /// <summary>
      /// The execute
      /// </summary>
       public const EventTask Execute = (EventTask)0x01;
      /// <summary>
      /// The query
      /// </summary>
       public const EventTask Query = (EventTask)0x02;
   }
}
