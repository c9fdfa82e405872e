-- Stand-in for SQL Server's SINTIA database: the tables and columns that Proceso Sufijos de Valor
-- reads and writes (catalogo, catarticulos, ncm, sufijos) and the procedure ObtenerSufijos, with a
-- few sample rows. T-SQL as the real server takes it; SqlServerStandIn runs it through --init.
CREATE TABLE [dbo].[catalogo] (
    [idcatalogo] varchar(10) NOT NULL PRIMARY KEY,
    [descripcion] varchar(100) NULL,
    [sufijoAA] varchar(100) NULL
)
GO
CREATE TABLE [dbo].[catarticulos] (
    [IdCatalogo] varchar(10) NOT NULL,
    [IDARTICULO] varchar(50) NOT NULL,
    [ncm] varchar(20) NULL,
    [Sufijos] varchar(500) NULL,
    [usuario] varchar(50) NULL,
    [fecha] datetime NULL,
    PRIMARY KEY ([IdCatalogo], [IDARTICULO])
)
GO
-- Position 8471.30.12.100A is stored as [001]='8471.30.12', [002]='100', [003]='A'.
CREATE TABLE [dbo].[ncm] (
    [001] varchar(10) NOT NULL,
    [002] varchar(3) NOT NULL,
    [003] varchar(1) NOT NULL,
    PRIMARY KEY ([001], [002], [003])
)
GO
-- Value suffixes of each position (SIM); the first two characters of SUFIJO are its flag.
CREATE TABLE [dbo].[sufijos] (
    [SIM] varchar(15) NOT NULL,
    [SUFIJO] varchar(4) NOT NULL,
    [NORMA] varchar(50) NULL,
    [DETALLE] varchar(200) NULL,
    PRIMARY KEY ([SIM], [SUFIJO])
)
GO
CREATE PROCEDURE [dbo].[ObtenerSufijos] @Posicion varchar(15)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT SIM, SUFIJO, NORMA, DETALLE FROM [dbo].[sufijos] WHERE SIM = @Posicion ORDER BY SUFIJO
END
GO
INSERT INTO [dbo].[catalogo] ([idcatalogo], [descripcion], [sufijoAA]) VALUES
    ('001', 'TEXTILES', 'AA(SIN MARCA)'),
    ('002', 'INFORMATICA', NULL)
GO
INSERT INTO [dbo].[ncm] ([001], [002], [003]) VALUES
    ('8471.30.12', '100', 'A'),
    ('5208.52.00', '100', 'X'),
    ('6109.10.00', '000', 'C'),
    ('8517.13.00', '000', 'H')
GO
INSERT INTO [dbo].[sufijos] ([SIM], [SUFIJO], [NORMA], [DETALLE]) VALUES
    ('8471.30.12.100A', 'AA', 'RES. 2847/10', 'MARCA'),
    ('8471.30.12.100A', 'ZA', 'RES. 2847/10', 'MODELO'),
    ('5208.52.00.100X', 'AA', 'RES. 2847/10', 'MARCA'),
    ('5208.52.00.100X', 'ZA', 'RES. 2847/10', 'OTRAS CARACTERISTICAS'),
    ('5208.52.00.100X', 'BA01', 'RES. 2847/10', 'ALGODON'),
    ('5208.52.00.100X', 'BA02', 'RES. 2847/10', 'POLIESTER'),
    ('5208.52.00.100X', 'BA03', 'RES. 2847/10', 'LINO'),
    ('6109.10.00.000C', 'AA', 'RES. 2847/10', 'MARCA'),
    ('6109.10.00.000C', 'BA01', 'RES. 2847/10', 'ALGODON'),
    ('6109.10.00.000C', 'BA02', 'RES. 2847/10', 'POLIESTER'),
    ('6109.10.00.000C', 'BB01', 'RES. 2847/10', 'HOMBRE'),
    ('6109.10.00.000C', 'BB02', 'RES. 2847/10', 'MUJER')
GO
INSERT INTO [dbo].[catarticulos] ([IdCatalogo], [IDARTICULO], [ncm], [Sufijos], [usuario], [fecha]) VALUES
    ('001', 'ART-001', '5208.52.00.100X', 'AA(SIN MARCA)-ZA(TELA)-BA01', 'Carga inicial', '2024-01-15 10:30:00'),
    ('002', 'PC-001', '8471.30.12.100A', NULL, 'Carga inicial', NULL)
GO
