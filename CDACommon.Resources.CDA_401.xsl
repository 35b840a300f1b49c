<?xml version="1.0" encoding="UTF-8"?>
<!--
  Renders a CDA R2 document as HTML in its plainest form, as CDA.xslt does, with its labels in the
  document's language (cda_l10n.xsl, cda_l10n.xml beside it): the document title, the patient
  (name, birth date, sex) and each section's title and narrative text, nested sections included.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:hl7="urn:hl7-org:v3" exclude-result-prefixes="hl7">
  <xsl:include href="cda_l10n.xsl"/>
  <xsl:output method="html" indent="yes" encoding="utf-8"/>

  <xsl:template match="/">
    <html>
      <head>
        <title><xsl:value-of select="hl7:ClinicalDocument/hl7:title"/></title>
      </head>
      <body>
        <xsl:apply-templates select="hl7:ClinicalDocument"/>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="hl7:ClinicalDocument">
    <h1><xsl:value-of select="hl7:title"/></h1>
    <xsl:for-each select="hl7:recordTarget/hl7:patientRole/hl7:patient">
      <p class="patient">
        <xsl:call-template name="getLocalizedString">
          <xsl:with-param name="key" select="'patient'"/>
        </xsl:call-template>
        <xsl:text> </xsl:text>
        <xsl:apply-templates select="hl7:name[1]"/>
        <xsl:text>, </xsl:text>
        <xsl:call-template name="getLocalizedString">
          <xsl:with-param name="key" select="'birthTime'"/>
        </xsl:call-template>
        <xsl:text> </xsl:text>
        <xsl:apply-templates select="hl7:birthTime/@value"/>
        <xsl:text>, </xsl:text>
        <xsl:call-template name="getLocalizedString">
          <xsl:with-param name="key" select="'sex'"/>
        </xsl:call-template>
        <xsl:text> </xsl:text>
        <xsl:value-of select="hl7:administrativeGenderCode/@code"/>
      </p>
    </xsl:for-each>
    <xsl:apply-templates select="hl7:component/hl7:structuredBody/hl7:component/hl7:section"/>
  </xsl:template>

  <xsl:template match="hl7:name">
    <xsl:for-each select="hl7:prefix|hl7:given|hl7:family|hl7:suffix">
      <xsl:if test="position() &gt; 1"><xsl:text> </xsl:text></xsl:if>
      <xsl:value-of select="."/>
    </xsl:for-each>
  </xsl:template>

  <!-- A date YYYYMMDD... as YYYY-MM-DD. -->
  <xsl:template match="@value">
    <xsl:value-of select="concat(substring(., 1, 4), '-', substring(., 5, 2), '-', substring(., 7, 2))"/>
  </xsl:template>

  <xsl:template match="hl7:section">
    <xsl:if test="hl7:title">
      <h2><xsl:value-of select="hl7:title"/></h2>
    </xsl:if>
    <xsl:apply-templates select="hl7:text"/>
    <xsl:apply-templates select="hl7:component/hl7:section"/>
  </xsl:template>

  <!-- The narrative block, element by element as its HTML counterpart. -->
  <xsl:template match="hl7:text">
    <div class="text"><xsl:apply-templates/></div>
  </xsl:template>
  <xsl:template match="hl7:paragraph">
    <p><xsl:apply-templates/></p>
  </xsl:template>
  <xsl:template match="hl7:list">
    <ul><xsl:apply-templates/></ul>
  </xsl:template>
  <xsl:template match="hl7:list[@listType = 'ordered']">
    <ol><xsl:apply-templates/></ol>
  </xsl:template>
  <xsl:template match="hl7:item">
    <li><xsl:apply-templates/></li>
  </xsl:template>
  <xsl:template match="hl7:content">
    <span><xsl:apply-templates/></span>
  </xsl:template>
  <xsl:template match="hl7:linkHtml">
    <a href="{@href}"><xsl:apply-templates/></a>
  </xsl:template>
  <xsl:template match="hl7:table|hl7:caption|hl7:thead|hl7:tbody|hl7:tfoot|hl7:tr|hl7:th|hl7:td|hl7:br|hl7:sub|hl7:sup">
    <xsl:element name="{local-name()}">
      <xsl:copy-of select="@colspan|@rowspan"/>
      <xsl:apply-templates/>
    </xsl:element>
  </xsl:template>
</xsl:stylesheet>
