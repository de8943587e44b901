/*
 * Event data carrying a single integer value that has been updated.
 */
using System;
namespace CrestronHomeController.Models;

public class UpdateEventArgs : EventArgs
{
    public int UpdatedValue { get; set; }

    public UpdateEventArgs(int updatedValue)
    {
        UpdatedValue = updatedValue;
    }
}
