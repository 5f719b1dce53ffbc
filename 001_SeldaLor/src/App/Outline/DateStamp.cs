/*
 * Four statuses with implicit values 0 to 3, so the default value is Success.
 */
namespace App.Outline
{
    enum DateStamp
    {
        Success,
        Warning,
        Failure,
        Pending
    }
}
