-- ZATLAS: the tables this program reads (settings, master data per client) and writes (export
-- header and goods positions), with the columns that CZatlasUpdate names.

CREATE TABLE Settings_GARRAVIA_ZATLAS_GDI (
    [Key] varchar(50) NOT NULL PRIMARY KEY,
    [Value] varchar(255)
);

CREATE TABLE ZATLAS_Stammdaten (
    SEND_MANDANT varchar(50) NOT NULL PRIMARY KEY,
    IDENT_PartnerNummer varchar(50),
    IDENT_KundenNummer varchar(50),
    IDENT_Mandantennummer varchar(50),
    KOPF_Anmelder_TIN varchar(50),
    KOPF_Ausfuhrzollstelle_Dienststellennummer varchar(50),
    KOPF_Ausfuhrzollstelle_eAM_Dienststellennummer varchar(50),
    KOPF_DezentrKommpartner_TIN varchar(50),
    KOPF_Ladeort_Code varchar(50)
);

CREATE TABLE ZATLAS_GDI_Stammdaten (
    SEND_MANDANT varchar(50) NOT NULL PRIMARY KEY,
    MANDANT_DB varchar(255),
    KOPF_ArtAnmeldung_Ueberfuehrung varchar(50),
    KOPF_BeteiligtenKonstellation varchar(50),
    KOPF_AntragAufErstattung numeric(10,0),
    KOPF_Befoerderungsmittel_Inland_Verkehrszweig numeric(10,0),
    KOPF_Befoerderungsmittel_Grenze_Verkehrszweig numeric(10,0),
    KOPF_Befoerderungsmittel_Grenze_Art numeric(10,0),
    KOPF_Befoerderungsmittel_Grenze_Staat varchar(50),
    KOPF_GV_Art numeric(10,0),
    VERFAHREN_Angemeldetes numeric(10,0),
    VERFAHREN_Vorangegangenes varchar(50),
    VORPAPIERE_Typ varchar(50)
);

CREATE TABLE ZATLAS_ExpDatKopf (
    IDENT_PartnerNummer varchar(50),
    IDENT_KundenNummer varchar(50),
    IDENT_Mandantennummer varchar(50),
    IDENT_ReferenzVorsystem_Kopf varchar(50) NOT NULL,
    KOPF_ArtAnmeldung_Ausfuhr varchar(50),
    KOPF_ArtAnmeldung_Ueberfuehrung varchar(50),
    KOPF_Bestimmungsland varchar(50),
    KOPF_ZeitpunktAnmeldung numeric(12,0),
    KOPF_BeteiligtenKonstellation varchar(50),
    KOPF_AntragAufErstattung numeric(10,0),
    KOPF_GesamtRohmasse numeric(18,3),
    KOPF_Bezugsnummer varchar(50),
    KOPF_AnzahlPositionen numeric(10,0),
    KOPF_Ladeort_Code varchar(50),
    KOPF_Befoerderungsmittel_Inland_Verkehrszweig numeric(10,0),
    KOPF_Befoerderungsmittel_Grenze_Verkehrszweig numeric(10,0),
    KOPF_Befoerderungsmittel_Grenze_Art numeric(10,0),
    KOPF_Befoerderungsmittel_Grenze_Staat varchar(50),
    KOPF_Ausfuhrzollstelle_Dienststellennummer varchar(50),
    KOPF_Ausfuhrzollstelle_eAM_Dienststellennummer varchar(50),
    KOPF_VorgeseheneAusgangszollstelle_Dienststellennnummer varchar(50),
    KOPF_GV_Art numeric(10,0),
    KOPF_GV_Rechnungspreis numeric(18,2),
    KOPF_GV_Waehrung varchar(50),
    KOPF_Empfaenger_Name varchar(100),
    KOPF_Empfaenger_StrasseHNR varchar(100),
    KOPF_Empfaenger_PLZ varchar(50),
    KOPF_Empfaenger_Ort varchar(100),
    KOPF_Empfaenger_Land varchar(50),
    KOPF_Anmelder_DtZollnummer numeric(10,0),
    KOPF_Anmelder_TIN varchar(50),
    KOPF_DezentrKommpartner_TIN varchar(50),
    VLOG_AUFTRAG varchar(50)
);

CREATE TABLE ZATLAS_ExpDatWare (
    IDENT_PartnerNummer varchar(50),
    IDENT_KundenNummer varchar(50),
    IDENT_Mandantennummer varchar(50),
    IDENT_ReferenzVorsystem_Kopf varchar(50) NOT NULL,
    IDENT_ReferenzVorsystem_Ware varchar(50) NOT NULL PRIMARY KEY,
    WARE_Positionsnummer numeric(10,0),
    WARE_Warennummer_KN8 varchar(50),
    WARE_Warennummer_TARIC varchar(50),
    WARE_Warennummer_ErsterZusatz varchar(50),
    WARE_Warennummer_ZweiterZusatz varchar(50),
    WARE_Warennummer_nationaleAngaben varchar(50),
    WARE_Warenbezeichnung varchar(255),
    WARE_RegistriernummerFremdsystem varchar(50),
    WARE_Vermerk varchar(255),
    WARE_Ursprungsbundesland varchar(50),
    WARE_Eigenmasse numeric(18,3),
    WARE_Rohmasse numeric(18,3),
    VERFAHREN_Angemeldetes numeric(10,0),
    VERFAHREN_Vorangegangenes varchar(50),
    VERFAHREN_Weiteres varchar(50),
    AUSSENHANDELSSTATISKTIK_Menge numeric(18,3),
    AUSSENHANDELSSTATISKTIK_Wert numeric(18,2),
    VORPAPIERE_Typ varchar(50)
);
