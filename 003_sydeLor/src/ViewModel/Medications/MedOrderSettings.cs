/*
 * What a new order's dialog leaves out of the orderable's defaults: its default dosage, its
 * default schedule (flags, combined with |).
 */
using System;

namespace sydeLor.ViewModel.Medications
{
    [Flags]
    public enum MedOrderSettings
    {
        DefaultSettings = 0,
        NoDefaultDosage = 1,
        NoDefaultSchedule = 2
    }
}
