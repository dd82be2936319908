/*
 * Exception type carrying a message and optional inner exception for Excel service failures.
 */
using System;

namespace OfficeApplication.MSExcel
{
    public class ExcelServiceException : Exception
    {
        public ExcelServiceException(string message)
          : base(message)
        {
        }

        public ExcelServiceException(string message, Exception innerException)
          : base(message, innerException)
        {
        }
    }
}
