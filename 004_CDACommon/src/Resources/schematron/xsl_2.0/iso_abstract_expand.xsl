<?xml version="1.0" encoding="UTF-8"?>
<!--
  First schematron pass: copies the schema with its abstract patterns expanded. Each
  pattern is-a="x" becomes a copy of the rules of the abstract pattern with id x, every "$name" in
  their context, test and select attributes replaced by the value of the param of that name; the
  abstract patterns themselves are dropped.
-->
<xsl:stylesheet version="2.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:sch="http://purl.oclc.org/dsdl/schematron">

  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="sch:pattern[@abstract='true']"/>

  <xsl:template match="sch:pattern[@is-a]">
    <xsl:variable name="params" select="sch:param"/>
    <sch:pattern>
      <xsl:copy-of select="@* except @is-a"/>
      <xsl:apply-templates select="//sch:pattern[@abstract='true'][@id=current()/@is-a]/*" mode="instance">
        <xsl:with-param name="params" select="$params" tunnel="yes"/>
      </xsl:apply-templates>
    </sch:pattern>
  </xsl:template>

  <xsl:template match="@*|node()" mode="instance">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()" mode="instance"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="@context|@test|@select" mode="instance">
    <xsl:param name="params" tunnel="yes"/>
    <xsl:attribute name="{name()}" select="sch:replace-params(., $params)"/>
  </xsl:template>

  <!-- Replaces the params one after another, longest name first, so $ab is not read as $a. -->
  <xsl:function name="sch:replace-params">
    <xsl:param name="text"/>
    <xsl:param name="params"/>
    <xsl:variable name="sorted" as="element()*">
      <xsl:perform-sort select="$params">
        <xsl:sort select="string-length(@name)" order="descending"/>
      </xsl:perform-sort>
    </xsl:variable>
    <xsl:sequence select="if (empty($sorted)) then string($text)
        else sch:replace-params(replace($text, concat('\$', $sorted[1]/@name), replace($sorted[1]/@value, '\$', '\\\$')), $sorted[position() gt 1])"/>
  </xsl:function>
</xsl:stylesheet>
