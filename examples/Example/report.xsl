<?xml version="1.0"?>
<!-- The example's HTML report: the case's title, each node's title and each table's rows. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html"/>
  <xsl:template match="/Node">
    <html>
      <body>
        <h1><xsl:value-of select="Title"/></h1>
        <xsl:for-each select=".//Node">
          <h2><xsl:value-of select="Title"/></h2>
          <table border="1">
            <xsl:for-each select="Rows/Row">
              <tr><xsl:for-each select="Values/Value"><td><xsl:value-of select="Title"/></td></xsl:for-each></tr>
            </xsl:for-each>
          </table>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
