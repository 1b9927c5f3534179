-- The sample company for host/: restored by the SAP stand-in on the first Connect.
INSERT INTO OADM (CompnyName) VALUES ('Sample Company');
