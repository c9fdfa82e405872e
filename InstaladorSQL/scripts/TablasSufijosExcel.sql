-- Tablas de asignaciones de sufijos del Proceso Sufijos de Valor, y tabla de version
CREATE TABLE [dbo].[CamposSufijosExcel] (
    [NCM] varchar(20) NOT NULL,
    [Sufijo] varchar(4) NOT NULL,
    [Columna] nvarchar(255) NULL,
    [PorDefecto] bit NOT NULL,
    [MatcheoValoresVerdaderos] int NULL,
    [EsComposicion] bit NOT NULL,
    PRIMARY KEY ([NCM], [Sufijo])
)
GO
CREATE TABLE [dbo].[ValoresVerdaderosSufijosExcel] (
    [NCM] varchar(20) NOT NULL,
    [Sufijo] varchar(4) NOT NULL,
    [ValorVerdadero] nvarchar(255) NOT NULL
)
GO
CREATE TABLE [dbo].[AliasComposicionSufijosExcel] (
    [NCM] varchar(20) NOT NULL,
    [Sufijo] varchar(4) NOT NULL,
    [Valor] nvarchar(255) NOT NULL
)
GO
CREATE TABLE [dbo].[version] (
    [propiedad] varchar(50) NOT NULL PRIMARY KEY,
    [valor] varchar(50) NOT NULL
)
GO
INSERT INTO [dbo].[version] ([propiedad], [valor]) VALUES ('ProcesoSufijos', '1')
GO
