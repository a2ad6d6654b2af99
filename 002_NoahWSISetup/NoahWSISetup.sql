-- Settings database of the Noah WSI setup program (002). Load it into the database that the
-- connection string in App.config names.

-- One row per settings group: slot is the group's ConfigurationType value, data the group's
-- settings serialized as XML.
CREATE TABLE IF NOT EXISTS preference (
	slot integer PRIMARY KEY,
	data bytea NOT NULL
);

-- Named on/off switches of the installation, such as WebServiceIntegration.
CREATE TABLE IF NOT EXISTS switch (
	name varchar(64) PRIMARY KEY,
	enabled boolean NOT NULL
);

INSERT INTO switch (name, enabled) VALUES ('WebServiceIntegration', false) ON CONFLICT (name) DO NOTHING;
