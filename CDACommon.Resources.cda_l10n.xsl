<?xml version="1.0" encoding="UTF-8"?>
<!--
  Labels for CDA_401.xsl: getLocalizedString gives the label of a key in the document's language
  (ClinicalDocument/languageCode), else in en-US, from cda_l10n.xml (schema cda_l10n.xsd).
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:hl7="urn:hl7-org:v3" xmlns:l10n="urn:hl7-org:v3/cda_l10n" exclude-result-prefixes="hl7 l10n">
  <xsl:variable name="l10n" select="document('cda_l10n.xml')/l10n:localization/l10n:translation"/>

  <xsl:template name="getLocalizedString">
    <xsl:param name="key"/>
    <xsl:param name="lang" select="/hl7:ClinicalDocument/hl7:languageCode/@code"/>
    <xsl:choose>
      <xsl:when test="$l10n[@key = $key and @lang = $lang]">
        <xsl:value-of select="$l10n[@key = $key and @lang = $lang]/@value"/>
      </xsl:when>
      <xsl:otherwise>
        <xsl:value-of select="$l10n[@key = $key and @lang = 'en-US']/@value"/>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
