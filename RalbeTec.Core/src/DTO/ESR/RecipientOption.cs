/*
 * Two values, Always and Never, with no converters or descriptions attached.
 */
using RalbeTec.Core.DTO.FDR;

namespace RalbeTec.Core.DTO.ESR
{
    public enum RecipientOption { Always, Never }
}
