/*
 * Windows Installer stand-in (msi.dll) for running the project under Mono.
 *
 * Install's MsiProductInfo P/Invokes msi.dll!MsiGetProductInfo with CharSet.Unicode, so the
 * wide entry point is the one given here. Mono loads this file, built as libmsi.so, for
 * "msi.dll" from beside the assembly or from LD_LIBRARY_PATH:
 *
 *     gcc -shared -fPIC -o libmsi.so msi.c
 *
 * It knows no products: every call answers ERROR_UNKNOWN_PRODUCT with an empty value, so
 * the project's own fallback reads the install location from the registry.
 */
#include <stdint.h>

#define ERROR_UNKNOWN_PRODUCT 1605u

uint32_t MsiGetProductInfoW(const void *szProduct, const void *szAttribute,
                            uint16_t *lpValueBuf, int32_t *pcchValueBuf)
{
    (void)szProduct;
    (void)szAttribute;
    if (lpValueBuf != 0 && pcchValueBuf != 0 && *pcchValueBuf > 0)
        lpValueBuf[0] = 0;
    if (pcchValueBuf != 0)
        *pcchValueBuf = 0;
    return ERROR_UNKNOWN_PRODUCT;
}
