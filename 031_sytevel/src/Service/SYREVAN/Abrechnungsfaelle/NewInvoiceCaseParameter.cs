/*
 * Parses one semicolon-separated parameter string into read-only properties, with the fields in
 * the order given in the class summary. The parameterless constructor leaves every string empty,
 * WindowHandle at 0 and both flags false.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Microsoft.Extensions.Logging;

using sytevel.Common.Extensions;
using sytevel.Common.Exceptions;
using sytevel.Common.Logging;

using sytevel.Config.Service.SYREVAN;

namespace sytevel.Service.SYREVAN.Abrechnungsfaelle
{
    /// <summary>
    /// 1->WindowHandle
    /// 2->PatientId
    /// 3->CompanyId
    /// 4->PlanungsfallId
    /// 5->StandortId
    /// 6->UsePlanungspositionen
    /// 7->IsDPSCCase
    /// </summary>
    public class NewInvoiceCaseParameter
    {
        private static readonly ILogger<NewInvoiceCaseParameter> _logger = LogManager.CreateLogger<NewInvoiceCaseParameter>();

        public NewInvoiceCaseParameter()
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="parameter"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public NewInvoiceCaseParameter(String parameter)
        {
            // A null or empty argument throws before any splitting is done.
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(parameter, nameof(parameter));
            // StringSplitOptions.None keeps empty fields, so the count check below counts them
            // too. For example, "42;P1;C1;F1;S1;true;no" gives WindowHandle 42,
            // UsePlanungspositionen true and IsDPSCCase false.
            List<String> parameterList = parameter.Split(new String[] { ";" }, StringSplitOptions.None).ToList();
            ExceptionFactory.ThrowIf(parameterList.Count != 7, "Der Parametersatz '{0}' ist ungültig.", parameter);
            // Convert.ToInt32 throws a FormatException if the first field is not a valid integer.
            WindowHandle = Convert.ToInt32(parameterList[0]);
            PatientId = parameterList[1];
            CompanyId = parameterList[2];
            PlanungsfallId = parameterList[3];
            StandordId = parameterList[4];
            // Only "true", in any letter case, sets the flag; any other text leaves it false.
            if (parameterList[5].Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                UsePlanungspositionen = true;
            }
            if (parameterList[6].Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                IsDPSCCase = true;
            }
            _logger.LogTrace("NewInvoiceCaseParameter - WindowHandle: '{0}', PatientId: '{1}', CompanyId: '{2}', PlanungsfallId: '{3}', StandortId: '{4}', UsePlanungspositionen: '{5}', IsDPSCCase: '{6}'", WindowHandle, PatientId, CompanyId, PlanungsfallId, StandordId, UsePlanungspositionen, IsDPSCCase);
        }

        public String PatientId { get; } = String.Empty;
        public String CompanyId { get; } = String.Empty;
        public String PlanungsfallId { get; } = String.Empty;
        public String StandordId { get; } = String.Empty;
        public Int32 WindowHandle { get; }
        public Boolean UsePlanungspositionen { get; }
        public Boolean IsDPSCCase { get; }
    }
}
