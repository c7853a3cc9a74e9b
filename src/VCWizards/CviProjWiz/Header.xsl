<?xml version="1.0" encoding="utf-8"?>
<!-- Makes the header file of a new CVI DLL or library project from the parameters of CviProjectWizard. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" />
  <xsl:param name="ProjectName" />
  <xsl:param name="SafeProjectNameUpper" />
  <xsl:param name="HeaderFile" />
  <xsl:param name="Date" />
  <xsl:template match="/">/* <xsl:value-of select="$HeaderFile" />: <xsl:value-of select="$ProjectName" />, created <xsl:value-of select="$Date" />. */

#ifndef __<xsl:value-of select="$SafeProjectNameUpper" />_H__
#define __<xsl:value-of select="$SafeProjectNameUpper" />_H__

#ifdef __cplusplus
    extern "C" {
#endif

#ifdef __cplusplus
    }
#endif

#endif /* __<xsl:value-of select="$SafeProjectNameUpper" />_H__ */
</xsl:template>
</xsl:stylesheet>
