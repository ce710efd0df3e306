/*
 * Turns a DateTime into short date, time, or short date-and-time text in the device's own format.
 */
using System;

namespace MelreRio.Services
{
    public interface IDeviceInfoService
    {
        String ConvertToDeviceShortDateFormat(DateTime inputDateTime );

        String ConvertToDeviceTimeFormat(DateTime inputDateTime);

        String ConvertToDeviceShortDateTimeFormat(DateTime inputDateTime);
    }
}
