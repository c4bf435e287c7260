/*
 * Wraps one alarm action as a list row and maps its runtime type to a localized label, checking
 * six known action classes in turn and falling back to the Unknown resource when none matches.
 */
using System;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class AlarmActionsListItemViewModel : InfoViewModel<AlarmActionInfo>
    {
        public string Type
        {
            get
            {
                // The first matching type check decides the label.
                if (Item is WebHookInfo) return Resources.Web_Hook;
                else if (Item is NotificationActionInfo) return Resources.Notification;
                else if (Item is ExecuteProcedureActionInfo) return Resources.Execute_Procedure;
                else if (Item is AwsKinesisAlarmActionInfo) return Resources.Aws_Kinesis_Alarm_Action;
                else if (Item is AwsSnsAlarmActionInfo) return Resources.Aws_Sns_Alarm_Action;
                else if (Item is AwsSqsAlarmActionInfo) return Resources.Aws_Sqs_Alarm_Action;
                else return Resources.Unknown;
            }
        }

        public AlarmActionsListItemViewModel(AlarmActionInfo alarmAction) : base(alarmAction) 
        {
        }
    }
}
