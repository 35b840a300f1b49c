<?xml version="1.0" encoding="UTF-8"?>
<!--
  Renders a Continuity of Care Record (ASTM CCR) as HTML in its plainest form: a title, the patient
  (the actor the Patient element names: name, birth date, sex) and each part of the body (Problems,
  Medications, Alerts ...) as a section listing its items by their description or product name.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:ccr="urn:astm-org:CCR" exclude-result-prefixes="ccr">
  <xsl:output method="html" indent="yes" encoding="utf-8"/>
  <xsl:key name="actor" match="ccr:Actor" use="ccr:ActorObjectID"/>

  <xsl:template match="/">
    <html>
      <head>
        <title>Continuity of Care Record</title>
      </head>
      <body>
        <h1>Continuity of Care Record</h1>
        <xsl:for-each select="key('actor', ccr:ContinuityOfCareRecord/ccr:Patient/ccr:ActorID)/ccr:Person">
          <p class="patient">
            <xsl:text>Patient: </xsl:text>
            <xsl:value-of select="ccr:Name/ccr:CurrentName/ccr:Given"/>
            <xsl:text> </xsl:text>
            <xsl:value-of select="ccr:Name/ccr:CurrentName/ccr:Family"/>
            <xsl:text>, born </xsl:text>
            <xsl:value-of select="substring(ccr:DateOfBirth/ccr:ExactDateTime, 1, 10)"/>
            <xsl:text>, sex </xsl:text>
            <xsl:value-of select="ccr:Gender/ccr:Text"/>
          </p>
        </xsl:for-each>
        <xsl:apply-templates select="ccr:ContinuityOfCareRecord/ccr:Body/*"/>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="ccr:Body/*">
    <h2><xsl:value-of select="local-name()"/></h2>
    <ul>
      <xsl:for-each select="*">
        <li><xsl:value-of select="(ccr:Description/ccr:Text|ccr:Product/ccr:ProductName/ccr:Text)[1]"/></li>
      </xsl:for-each>
    </ul>
  </xsl:template>
</xsl:stylesheet>
