<?xml version="1.0" encoding="UTF-8"?>
<!--
  Second schematron pass: compiles an expanded schema into an XSLT 2.0 stylesheet that validates a
  document and writes SVRL. The namespaces of the schema's sch:ns elements are declared on it.
  Each pattern is one mode: every element and attribute is visited, and the first rule of the
  pattern whose context matches it fires (svrl:fired-rule). An assert whose test is false writes an
  svrl:failed-assert, a report whose test is true an svrl:successful-report, each with the id and
  test of the check, the location of the node as a path of local names that XPath 1.0 can select
  (/*[local-name()='ClinicalDocument'][1]/...) and the check's text.
-->
<xsl:stylesheet version="2.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:axsl="http://www.w3.org/1999/XSL/TransformAlias"
    xmlns:sch="http://purl.oclc.org/dsdl/schematron"
    xmlns:svrl="http://purl.oclc.org/dsdl/svrl"
    exclude-result-prefixes="sch">

  <xsl:namespace-alias stylesheet-prefix="axsl" result-prefix="xsl"/>
  <xsl:output method="xml" indent="yes"/>

  <xsl:template match="/sch:schema">
    <axsl:stylesheet version="2.0">
      <xsl:for-each select="sch:ns">
        <xsl:namespace name="{@prefix}" select="string(@uri)"/>
      </xsl:for-each>
      <axsl:template match="/">
        <svrl:schematron-output title="{sch:title}">
          <xsl:for-each select="sch:pattern">
            <svrl:active-pattern id="{@id}"/>
            <axsl:apply-templates select="/" mode="M{position()}"/>
          </xsl:for-each>
        </svrl:schematron-output>
      </axsl:template>
      <xsl:apply-templates select="sch:pattern"/>
    </axsl:stylesheet>
  </xsl:template>

  <xsl:template match="sch:pattern">
    <xsl:variable name="mode" select="concat('M', position())"/>
    <xsl:for-each select="sch:rule">
      <axsl:template match="{@context}" priority="{1000 - position()}" mode="{$mode}">
        <svrl:fired-rule context="{sch:avt(@context)}"/>
        <xsl:apply-templates select="sch:assert|sch:report"/>
        <axsl:apply-templates select="@*|*" mode="{$mode}"/>
      </axsl:template>
    </xsl:for-each>
    <axsl:template match="@*|node()" priority="-1" mode="{$mode}">
      <axsl:apply-templates select="@*|*" mode="{$mode}"/>
    </axsl:template>
  </xsl:template>

  <xsl:template match="sch:assert">
    <axsl:if test="not({@test})">
      <svrl:failed-assert id="{@id}" test="{sch:avt(@test)}">
        <xsl:call-template name="location-and-text"/>
      </svrl:failed-assert>
    </axsl:if>
  </xsl:template>

  <xsl:template match="sch:report">
    <axsl:if test="{@test}">
      <svrl:successful-report id="{@id}" test="{sch:avt(@test)}">
        <xsl:call-template name="location-and-text"/>
      </svrl:successful-report>
    </axsl:if>
  </xsl:template>

  <!-- Text written as an attribute of a literal result element, where braces must be doubled. -->
  <xsl:function name="sch:avt">
    <xsl:param name="text"/>
    <xsl:sequence select="replace(replace($text, '\{', '{{'), '\}', '}}')"/>
  </xsl:function>

  <xsl:template name="location-and-text">
    <axsl:attribute name="location" select="(string-join(for $n in ancestor-or-self::node()[parent::node()] return concat('/', if ($n instance of attribute()) then '@' else '', '*[local-name()=''', local-name($n), ''']', if ($n instance of element()) then concat('[', count($n/preceding-sibling::*[local-name() = local-name($n)]) + 1, ']') else ''), '')[. ne ''], '/')[1]"/>
    <svrl:text><xsl:value-of select="normalize-space(.)"/></svrl:text>
  </xsl:template>
</xsl:stylesheet>
