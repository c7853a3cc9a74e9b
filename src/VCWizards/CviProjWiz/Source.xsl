<?xml version="1.0" encoding="utf-8"?>
<!-- Makes the source file of a new CVI project from the parameters of CviProjectWizard. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" />
  <xsl:param name="ProjectName" />
  <xsl:param name="SafeProjectNameUpper" />
  <xsl:param name="SourceFile" />
  <xsl:param name="HeaderFile" />
  <xsl:param name="Date" />
  <xsl:param name="Target" />
  <xsl:template match="/">/* <xsl:value-of select="$SourceFile" />: <xsl:value-of select="$ProjectName" />, created <xsl:value-of select="$Date" />. */
<xsl:choose>
<xsl:when test="$Target = 'Exe'">
#include &lt;windows.h&gt;
#include &lt;cvirte.h&gt;

int __stdcall WinMain (HINSTANCE hInstance, HINSTANCE hPrevInstance, LPSTR lpszCmdLine, int nCmdShow)
{
    if (InitCVIRTE (hInstance, 0, 0) == 0)
        return -1;    /* out of memory */

    return 0;
}
</xsl:when>
<xsl:when test="$Target = 'Dll'">
#include &lt;windows.h&gt;
#include &lt;cvirte.h&gt;
#include "<xsl:value-of select="$HeaderFile" />"

int __stdcall DllMain (HINSTANCE hinstDLL, DWORD fdwReason, LPVOID lpvReserved)
{
    switch (fdwReason)
    {
        case DLL_PROCESS_ATTACH:
            if (InitCVIRTE (hinstDLL, 0, 0) == 0)
                return 0;    /* out of memory */
            break;
        case DLL_PROCESS_DETACH:
            CloseCVIRTE ();
            break;
    }

    return 1;
}
</xsl:when>
<xsl:otherwise>
#include "<xsl:value-of select="$HeaderFile" />"
</xsl:otherwise>
</xsl:choose>
</xsl:template>
</xsl:stylesheet>
