-- SAMPLE DATA for the README's example (example.sh): the ZATLAS master data of client GDI01,
-- whose client database is the sample GDI database that example.sh creates from stubs/gdi.sql.
INSERT INTO ZATLAS_Stammdaten (SEND_MANDANT, IDENT_PartnerNummer, IDENT_KundenNummer, IDENT_Mandantennummer, KOPF_Anmelder_TIN, KOPF_Ausfuhrzollstelle_Dienststellennummer, KOPF_Ausfuhrzollstelle_eAM_Dienststellennummer, KOPF_DezentrKommpartner_TIN, KOPF_Ladeort_Code)
VALUES ('GDI01', 'P100', 'K200', 'M01', 'DE123456789', 'DE004711', 'DE004712', 'DE987654321', 'DE-MUC');
INSERT INTO ZATLAS_GDI_Stammdaten (SEND_MANDANT, MANDANT_DB, KOPF_ArtAnmeldung_Ueberfuehrung, KOPF_BeteiligtenKonstellation, KOPF_AntragAufErstattung, KOPF_Befoerderungsmittel_Inland_Verkehrszweig, KOPF_Befoerderungsmittel_Grenze_Verkehrszweig, KOPF_Befoerderungsmittel_Grenze_Art, KOPF_Befoerderungsmittel_Grenze_Staat, KOPF_GV_Art, VERFAHREN_Angemeldetes, VERFAHREN_Vorangegangenes, VORPAPIERE_Typ)
VALUES ('GDI01', '/tmp/garravia-example/gdi.fdb', '10', 'A', 0, 3, 3, 30, 'DE', 11, 10, '00', 'N325');
